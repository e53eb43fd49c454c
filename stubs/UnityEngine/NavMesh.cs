// Stand-in for the Unity engine: navigation on the ground, the plane y = 0, along straight paths.
namespace UnityEngine
{
	public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }
	
	public struct NavMeshHit
	{
		public Vector3 position;
	}
	
	public class NavMeshPath
	{
		public NavMeshPathStatus status = NavMeshPathStatus.PathInvalid;
		public Vector3[] corners = { };
	}
	
	public static class NavMesh
	{
		public static int GetNavMeshLayerFromName(string name)
		{
			return 0;
		}
		
		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int allowedMask)
		{
			hit.position = new Vector3(sourcePosition.x, 0, sourcePosition.z);
			// The hit is always on y = 0 straight above or below, found only if the source's
			// height is within maxDistance; the mask is ignored.
			return System.Math.Abs(sourcePosition.y) <= maxDistance;
		}
		
		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int passableMask, NavMeshPath path)
		{
			path.corners = new[] { new Vector3(sourcePosition.x, 0, sourcePosition.z), new Vector3(targetPosition.x, 0, targetPosition.z) };
			path.status = NavMeshPathStatus.PathComplete;
			return true;
		}
	}
	
	public class NavMeshAgent : Behaviour
	{
		public float speed = 3.5f;
		public float angularSpeed = 120;
		public float acceleration = 8;
		Vector3[] corners;
		bool stopped;
		
		public bool hasPath {
			get { return corners != null; }
		}
		
		public bool pathPending {
			get { return false; }
		}
		
		public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
		{
			return NavMesh.CalculatePath(transform.position, targetPosition, -1, path);
		}
		
		public bool SetPath(NavMeshPath path)
		{
			corners = path.corners;
			return true;
		}
		
		public void Stop(bool stopUpdates)
		{
			stopped = true;
		}
		
		public void Resume()
		{
			stopped = false;
		}
		
		// Walks the path at its speed; the path ends on arrival.
		internal override void Tick()
		{
			if (!hasPath || stopped) {
				return;
			}
			var end = corners[corners.Length - 1];
			var toEnd = end - transform.position;
			var step = speed * Time.deltaTime;
			if (toEnd.magnitude <= step) {
				transform.position = end;
				corners = null;
			} else {
				// Moves straight at full speed towards the last corner, so acceleration and
				// angularSpeed have no effect, unlike Unity's agent.
				transform.position = transform.position + toEnd.normalized * step;
			}
		}
	}
}

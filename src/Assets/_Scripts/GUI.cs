/*
 * Runs the game's on-screen flow. A start sequence waits five seconds and then for any key before
 * playing the "GUI Appear" animation. A 180-second countdown is shown as m:ss, alongside counts of
 * standing buildings and living innocent citizens, and a one-second "well done" banner can be
 * shown on request. When the timer runs out or Escape is pressed, the end screen shows the final
 * stats and reloads scene 0 on a key press. EnableControls sets the static controlsEnabled flag
 * that LookAround reads and starts the timer. CalcStats fills statCounters by StatNames index, and
 * SetStatText copies them to the stats objects in that same order.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class GUI : MonoBehaviour
{
    /// <summary>
    /// EnableControls picks the next false-alarm time uniformly in this range after the current
    /// time, e.g. Time.time 30 gives a value between 40 and 45.
    /// </summary>
    public const float falseAlarmMinSeconds = 10f;
    public const float falseAlarmMaxSeconds = 15f;

    public GameObject wellDone;
    public GameObject endScreen;
    public GameObject timer;
    public GameObject[] disableOnEnd;

    /// <summary>
    /// Set in Awake, so other scripts reach the instance through this field.
    /// </summary>
    public static GUI main;

    /// <summary>
    /// Seconds left, counted down in Update only while timerEnabled is set.
    /// </summary>
    private float timeLeft = 180;
    /// <summary>
    /// Last whole second written to the timer, so the text is only rewritten when the displayed
    /// value changes.
    /// </summary>
    int displayTime;

    public enum StatNames { BuildingsLost, BuildingsRemaining, AgentsRecruited, AgentsRemoved, TraitorsRemoved, TraitorsRemaining, InnocentsRemoved, InnocentsRemaining }
    public GameObject[] stats;
    /// <summary>
    /// One slot per StatNames value, indexed by the enum cast to int.
    /// </summary>
    int[] statCounters = new int[8];
    bool timerEnabled = false;

    /// <summary>
    /// Static, so Awake resets it to false after the scene reload at the end.
    /// </summary>
    public static bool controlsEnabled = false;

    public GameObject buildingCounter;
    public GameObject citizenCounter;

    public static float falseAlarmNextTime;

    public void SetStat(StatNames stat, int value)
    {
        statCounters[(int)stat] = value;
    }

    public void Awake()
    {
        controlsEnabled = false;
        main = this;
    }

    public void Start()
    {
        StartCoroutine(StartScreenSequence());
    }

    public void EnableControls()
    {
        controlsEnabled = true;
        timerEnabled = true;

        falseAlarmNextTime = Time.time + Random.Range(falseAlarmMinSeconds, falseAlarmMaxSeconds);

        UpdateBuildingCount();
        UpdateCitizenCount();
    }

    public void DisableControls()
    {
        controlsEnabled = false;
    }

    public void UpdateBuildingCount()
    {
        // Scans the whole scene on each call and counts buildings not yet destroyed.
        int total = FindObjectsOfType<Building>().Count(b => b.destroyed == false);
        UpdateText(buildingCounter, "Buildings left: " + total);
    }

    public void UpdateCitizenCount()
    {
        // Innocents only: alive, not a traitor and not an agent.
        int total = FindObjectsOfType<Citizen>().Count(c => c.status != Citizen.Status.Dead && c.isTraitor == false && c.isAgent == false);
        UpdateText(citizenCounter, "Citizens left: " + total);
    }

    public void CalcStats()
    {
        SetStat(StatNames.BuildingsRemaining, FindObjectsOfType<Building>().Count(b => b.destroyed == false));
        // Each SetStat runs its own scene scan, and lost plus remaining equals all buildings
        // found.
        SetStat(StatNames.BuildingsLost, FindObjectsOfType<Building>().Count(b => b.destroyed == true));

        SetStat(StatNames.InnocentsRemaining,   FindObjectsOfType<Citizen>().Count(c => c.status != Citizen.Status.Dead && c.isTraitor == false && c.isAgent == false));
        SetStat(StatNames.TraitorsRemaining,    FindObjectsOfType<Citizen>().Count(c => c.status != Citizen.Status.Dead && c.isTraitor == true));

        SetStat(StatNames.InnocentsRemoved,     FindObjectsOfType<Citizen>().Count(c => c.status == Citizen.Status.Dead && c.isTraitor == false && c.isAgent == false));
        SetStat(StatNames.TraitorsRemoved,      FindObjectsOfType<Citizen>().Count(c => c.status == Citizen.Status.Dead && c.isTraitor == true));
        SetStat(StatNames.AgentsRemoved,        FindObjectsOfType<Citizen>().Count(c => c.status == Citizen.Status.Dead && c.isAgent == true));

        // Counts agents whether alive or dead, so it includes those in AgentsRemoved.
        SetStat(StatNames.AgentsRecruited,      FindObjectsOfType<Citizen>().Count(c => c.isAgent == true));
    }

    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (!controlsEnabled)
                Application.Quit();
            if (timerEnabled)
                ShowEndScreen();
            else
                Application.Quit();
        }

        // DEBUG terminating
        if (Input.GetKeyDown(KeyCode.F2))
            ShowEndScreen();

        if (timerEnabled)
        {
            timeLeft -= Time.deltaTime;
            // Rounding up keeps a second on screen until it has fully passed, e.g. 59.2 left shows
            // 60, which is "1:00". The game ends only once timeLeft reaches -1, because CeilToInt
            // returns 0 until then.
            int timeLeft_rounded = Mathf.CeilToInt(timeLeft);
            if (timeLeft_rounded < 0)
            {
                timeLeft_rounded = 0;
                ShowEndScreen();
                // Turning the timer off stops this branch from calling ShowEndScreen again on
                // later frames.
                timerEnabled = false;
            }

            if (timeLeft_rounded != displayTime)
            {
                displayTime = timeLeft_rounded;
                // Example: 125 seconds becomes "2:05".
                string time = string.Format("{0:0}:{1:00}", timeLeft_rounded / 60, timeLeft_rounded % 60);
                UpdateText(timer, time);
            }
        }
    }

    void UpdateText(GameObject obj, string newText)
    {
        // Every GUIText under the object gets the same string.
        GUIText[] texts = obj.GetComponentsInChildren<GUIText>();
        foreach (GUIText text in texts)
            text.text = newText;
    }

    // EVENT HANDLER
    public void AnimationDone()
    {
        // Stops this object's animator once its animation ends. EndScreenSequence re-enables it
        // before playing "EndScreen".
        GetComponent<Animator>().enabled = false;
    }

    public void ShowWellDone(string text)
    {
        StartCoroutine(WellDoneSequence(text));
    }

    public void ShowEndScreen()
    {
        StartCoroutine(EndScreenSequence());
    }

    IEnumerator WellDoneSequence(string text)
    {
        // While the banner is already showing, a new request and its text are dropped.
        if (wellDone.activeSelf)
            yield break;

        wellDone.SetActive(true);
        Animator animator = wellDone.GetComponent<Animator>();

        GUIText[] children = wellDone.GetComponentsInChildren<GUIText>();
        foreach (GUIText child in children)
        {
            child.text = text;
        }

        animator.Play("WellDone");
        // Polls each frame until one second of game time has passed, then hides the banner.
        float done = Time.time + 1.0f;
        while (Time.time < done)
            yield return null;

        animator.StopPlayback();
        wellDone.SetActive(false);
    }

    IEnumerator StartScreenSequence()
    {
        float done = Time.time + 5.0f;
        while (Time.time < done)
            yield return null;

        while (!Input.anyKey)
            yield return null;

        GetComponent<Animator>().Play("GUI Appear");
    }

    IEnumerator EndScreenSequence()
    {
        // Guards against repeated calls, because Escape, F2 and the timer can all start this
        // sequence.
        if (endScreen.activeSelf)
            yield break;

        // Stops whatever the central audio source is playing before the game-end sample.
        CentralSound.main.audio.Stop();
        CentralSound.main.Play(CentralSound.main.samples.gameEnd);

        CalcStats();

        // Relies on stats being ordered like StatNames, since the index is used for both arrays.
        for (int i = 0; i < stats.Length; i++)
        {
            SetStatText(i);
        }

        endScreen.SetActive(true);

        Animator animator = GetComponent<Animator>();
        animator.enabled = true;
        animator.Play("EndScreen");

        float done = Time.time + 5.0f;
        while (Time.time < done)
            yield return null;

        while (!Input.anyKey)
            yield return null;

        // Reloads the first scene, which runs Awake again and resets the static control flag.
        Application.LoadLevel(0);
    }

    void SetStatText(int index)
    {
        string text = statCounters[index].ToString();
        stats[index].GetComponent<GUIText>().text = text;
        // Writes the same text to the child named "S" as well as to the object itself.
        stats[index].transform.FindChild("S").GetComponent<GUIText>().text = text;
    }
}

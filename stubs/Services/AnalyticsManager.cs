// Plain stand-in for the analytics service: events are written to the log.
using UnityEngine;

public class AnalyticsManager : MonoBehaviour
{
    private static AnalyticsManager m_instance;

    public enum Event { AcceptPolicy }

    public static AnalyticsManager Instance
    {
        get
        {
            if (m_instance == null)
                m_instance = FindObjectOfType<AnalyticsManager>();
            if (m_instance == null)
                m_instance = new GameObject("AnalyticsManager").AddComponent<AnalyticsManager>();
            return m_instance;
        }
    }

    public void LogEvent(Event analyticsEvent)
    {
        Debug.Log("AnalyticsManager: " + analyticsEvent);
    }
}

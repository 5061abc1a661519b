// Stand-in for Unity Analytics and Performance Reporting switches (UnityEngine.Analytics): plain
// flags that print when changed.
using UnityStubs;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        static bool m_enabled = true, m_deviceStats = true, m_limitTracking;

        public static bool enabled { get => m_enabled; set => Set("Analytics.enabled", ref m_enabled, value); }
        public static bool deviceStatsEnabled { get => m_deviceStats; set => Set("Analytics.deviceStatsEnabled", ref m_deviceStats, value); }
        public static bool limitUserTracking { get => m_limitTracking; set => Set("Analytics.limitUserTracking", ref m_limitTracking, value); }

        internal static void Set(string name, ref bool field, bool value)
        {
            if (field == value) return;
            field = value;
            SdkLog.Print("UnityAnalytics", name + " = " + value);
        }
    }

    public static class PerformanceReporting
    {
        static bool m_enabled = true;

        public static bool enabled { get => m_enabled; set => Analytics.Set("PerformanceReporting.enabled", ref m_enabled, value); }
    }
}

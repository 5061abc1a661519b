// Stand-in for the iOS haptics plugin (global iOSHapticController): there is none on Android, so
// instance stays null; the triggers would print.
using UnityEngine;
using UnityStubs;

public class iOSHapticController : MonoBehaviour
{
    public static iOSHapticController instance;

    public void TriggerImpactLight() => SdkLog.Print("Haptic", "ImpactLight");
    public void TriggerImpactMedium() => SdkLog.Print("Haptic", "ImpactMedium");
    public void TriggerImpactHeavy() => SdkLog.Print("Haptic", "ImpactHeavy");
}

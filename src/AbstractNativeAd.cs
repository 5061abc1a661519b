/*
 * Empty abstract MonoBehaviour base that native ad components such as FacebookNativeAd derive
 * from.
 */
using UnityEngine;

public abstract class AbstractNativeAd : MonoBehaviour
{

}

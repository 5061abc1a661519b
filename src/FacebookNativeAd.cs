/*
 * Native ad component deriving from AbstractNativeAd, with no behavior of its own.
 */
using UnityEngine;

public class FacebookNativeAd : AbstractNativeAd {

}

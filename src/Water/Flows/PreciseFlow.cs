/*
 * Declares a flow with no members, inheriting everything from BaseFlow.
 */
using UnityEngine;
using Five;
using Albeza;
using Water.Items;

namespace Water.Flows {
    public class PreciseFlow : BaseFlow {
        
    }
}

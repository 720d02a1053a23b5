/*
 * Supplies coroutine yield instructions: a new WaitForSeconds on each call, and single shared
 * FixedUpdate and EndOfFrame instances that every caller reuses.
 */
using UnityEngine;

namespace Echo {
    public static class WaitFor {

        public static WaitForSeconds Seconds( float seconds ) {
            return new WaitForSeconds( seconds );
        }

        public static WaitForFixedUpdate FixedUpdate { get; } = new();
        public static WaitForEndOfFrame EndOfFrame { get; } = new();
    }
}

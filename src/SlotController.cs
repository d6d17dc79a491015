/*
 * Holds a slot's saved instance, its static layout data and a merging flag.
 */
using mobi.garnodor.data;
using UnityEngine;

namespace mobi.garnodor
{
    public class SlotController : MonoBehaviour
    {
        public bool IsMerging;
        public SlotInstance SlotInstanceData;
        public SlotData StaticSlotData;
    }
}

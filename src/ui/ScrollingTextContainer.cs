/*
 * Turns queued texts into text objects under this transform, one every 0.1 s, so a burst of
 * messages appears staggered. AddText only queues; the coroutine started in Start does all the
 * creating.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace mobi.garnodor.ui
{
    public class ScrollingTextContainer : MonoBehaviour
    {
        private WaitForSeconds showTextInterval;
        public GameObject TextPrefab;
        private Queue<string> textQueue;

        private void Start()
        {
            textQueue = new Queue<string>();

            // One cached wait object is reused for every pause instead of a new one on each loop.
            showTextInterval = new WaitForSeconds(0.1f);
            StartCoroutine(ShowTextRoutine());
        }

        private IEnumerator ShowTextRoutine()
        {
            while (true)
            {
                // Five texts added together appear over about 0.4 s, one per pass.
                if (textQueue.Count > 0)
                {
                    var text = textQueue.Dequeue();
                    var go = Instantiate(TextPrefab, transform);
                    go.GetComponentInChildren<TextMeshProUGUI>().text = text;
                }

                yield return showTextInterval;
            }
        }

        public void AddText(string text)
        {
            textQueue.Enqueue(text);
        }
    }
}

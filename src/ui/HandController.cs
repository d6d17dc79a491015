/*
 * Shows a pointing hand on the canvas that presses and triggers a tap animation in a loop. The
 * target can be a world object, which GetTargetScreenPosition turns into canvas coordinates, or a
 * canvas position given directly. ShowHand places the hand and the tap animation and starts the
 * loop. HideHand stops the loop and hides the hand.
 */
using System;
using System.Collections;
using UnityEngine;

namespace mobi.garnodor.ui
{
    public class HandController : MonoBehaviour
    {
        private static readonly int Tap = Animator.StringToHash("Tap");
        public static HandController Instance;
        public RectTransform CanvasTransform;
        private GameObject hand;
        private Animator tapAnimator;
        private Coroutine tapRoutine;

        private void Awake()
        {
            Instance = this;
            hand = transform.Find("Hand").gameObject;
            tapAnimator = transform.Find("TapAnim").GetComponent<Animator>();
        }

        public void ShowHand(GameObject target, Vector2 initialHandPosOffset, float interval = 0.2f)
        {
            var targetPos = GetTargetScreenPosition(target);
            ShowHand(initialHandPosOffset, targetPos, interval);
        }

        public void ShowHand(Vector2 targetPos, Vector2 initialHandPosOffset, float interval = 0.2f)
        {
            hand.SetActive(true);
            // The hand and the tap animation share one spot: the target plus the offset.
            hand.GetComponent<RectTransform>().anchoredPosition = targetPos + initialHandPosOffset;
            tapAnimator.GetComponent<RectTransform>().anchoredPosition = targetPos + initialHandPosOffset;
            tapRoutine = StartCoroutine(TapRoutine(interval));
        }

        public void HideHand()
        {
            if (tapRoutine != null)
            {
                StopCoroutine(tapRoutine);
                // Clearing the trigger stops a tap that was set just before the stop from playing
                // later.
                tapAnimator.ResetTrigger(Tap);
            }

            hand.SetActive(false);
        }

        private IEnumerator TapRoutine(float interval)
        {
            var mover = 0f;
            while (true)
            {
                // At 5 per second the press takes about 0.2 s. Clamping at 1 lets the equality
                // check below match exactly.
                mover += Time.deltaTime * 5f;
                if (mover > 1) mover = 1;

                hand.GetComponent<RectTransform>().localScale = new Vector3(Mathf.Lerp(1, 0.8f, mover),
                    Mathf.Lerp(1, 0.8f, mover), 1);

                // While the hand is hidden the loop stays at full press without tapping. Once the
                // hand is visible, the loop resets the scale, fires the tap and waits the interval
                // before the next press.
                if (Math.Abs(mover - 1) < Mathf.Epsilon && hand.activeSelf)
                {
                    hand.GetComponent<RectTransform>().localScale = Vector3.one;

                    mover = 0f;
                    tapAnimator.SetTrigger(Tap);
                    yield return new WaitForSeconds(interval);
                }

                yield return null;
            }
        }

        public Vector2 GetTargetScreenPosition(GameObject target)
        {
            var viewportPos = Camera.main.WorldToViewportPoint(target.transform.position);
            // Viewport coordinates run from 0 to 1 starting at the bottom left, so a point at
            // (0.5, 0.25) on a 1080×1920 canvas maps to (540, 480).
            return new Vector2(CanvasTransform.rect.width * viewportPos.x,
                CanvasTransform.rect.height * viewportPos.y);
        }
    }
}

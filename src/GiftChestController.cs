/*
 * A gift chest drifts toward a fixed point while its inner container bobs. A tap before the drift
 * ends plays a pop-and-shrink animation and opens a gold reward screen. An untapped chest logs a
 * miss and destroys itself. The drift coroutine handle doubles as the flag for whether the chest
 * can still be tapped.
 */
using System.Collections;
using mobi.garnodor.data;
using UnityEngine;

namespace mobi.garnodor
{
    public class GiftChestController : MonoBehaviour
    {
        /// <summary>
        /// Fixed world point the chest drifts toward; the drift ends 5 units short of it in x.
        /// </summary>
        static Vector3 _target = new Vector3(29.9f, 20f, 32.1f);

        private Transform container;
        private Coroutine moveRoutine;

        private void Start()
        {
            container = transform.Find("Container");
            moveRoutine = StartCoroutine(MoveRoutine());
        }

        private void OnMouseDown()
        {
            // A tap that lands on UI elements does not open the chest.
            if (Utils.IsTouchOverUi() || moveRoutine == null)
            {
                return;
            }
            // Stopping the drift keeps the chest from being destroyed as missed while the gift
            // animation plays; a later tap finds no drift and opens no second gift.
            StopCoroutine(moveRoutine);
            moveRoutine = null;
            
            StartCoroutine(GiveGiftRoutine());
        }

        private IEnumerator GiveGiftRoutine()
        {
            // Pops up to 1.5 at 5 per second, then shrinks to zero at 10 per second. From scale 1
            // that takes about 0.1 and then 0.15 seconds.
            var targetScale = 1.5f;
            var curScale = transform.localScale.x;
            while (curScale < targetScale)
            {
                curScale += 5f * Time.deltaTime;
                transform.localScale = new Vector3(curScale, curScale, curScale);
                yield return null;
            }

            targetScale = 0f;
            while (curScale > targetScale)
            {
                curScale -= 10f * Time.deltaTime;
                transform.localScale = new Vector3(curScale, curScale, curScale);
                yield return null;
            }
            
            var rewardData = new RewardData()
            {
                typeId = RewardType.Gold,
                subTypeId = 2,        
                amount = 1.25f,
            };

            // The reward screen opens before the chest object is destroyed.
            UiController.Instance.ShowClaimRewardScreen(rewardData);
            Destroy(gameObject);
            yield return null;
        }

        private IEnumerator MoveRoutine()
        {
            // Runs while x is below 24.9. Each physics step moves the chest up to 3 units per
            // second toward the target, while the container bobs by sin(time) times the frame
            // time, a swing of about two units at most. Leaving the loop counts as a missed chest.
            while (transform.position.x < _target.x - 5)
            {
                yield return new WaitForFixedUpdate();
                var moveSpeed = 3;
                var rideSpeed = 1;
                transform.position = Vector3.MoveTowards(transform.position, _target, moveSpeed * Time.deltaTime);
                var containerPos = container.position;
                containerPos.y += Mathf.Sin(Time.time) * Time.deltaTime * rideSpeed;
                container.position = containerPos;
            }
            AnalyticsWrapper.LogEvent("giftChestMissed");
            Destroy(gameObject);
        }
    }
}

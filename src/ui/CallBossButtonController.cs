/*
 * Every ten seconds, while enabled and no hint is showing, estimates whether current damage could
 * beat the boss in time and, if so, shows a hand over this button. Disabling hides the hand and
 * allows the hint again.
 */
using System.Collections;
using System.Collections.Generic;
using mobi.garnodor.data;
using UnityEngine;
using UnityEngine.UI;

namespace mobi.garnodor.ui
{
    public class CallBossButtonController : MonoBehaviour
    {
        GameDataController gd;
        bool handActive;
        void Start(){
            gd = GameDataController.Instance;
        }

        void OnEnable(){
            StartCoroutine(CheckDamageRoutine());
        }

        IEnumerator CheckDamageRoutine(){
            while (true)
            {
                yield return new WaitForSeconds(10);
                // Once the hand is shown it stays until OnDisable.
                if(handActive)
                    continue;
                
                var weaponDps = gd.GetTotalWeaponDps();
                // Example: dps 100, base damage 5, modifier 0.1 gives 15 per click, then 100 + 15
                // * 10 = 250, compared with boss health divided by timeToBeatBoss.
                var avgClickDamage = gd.staticData.playerData.baseWeaponDamage + weaponDps * gd.staticData.playerData.damageModifier;
                var weaponDamageOver10Sec = gd.GetTotalWeaponDps() + avgClickDamage * 10;
                if (gd.CalculateBossHealth()/gd.staticData.enemyData.timeToBeatBoss < weaponDamageOver10Sec)
                {
                    ShowHand();
                }
            }
        }

        void OnDisable(){
            handActive = false;
            HandController.Instance.HideHand();
        }

        private void ShowHand()
        {
            handActive = true;
            HandController.Instance.ShowHand(gameObject, new Vector2(0,-70), 0.6f);
        }
    }
}

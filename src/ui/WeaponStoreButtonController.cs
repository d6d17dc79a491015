/*
 * Shows a free badge on the weapon store button and checks the conditions again every frame.
 */
using System;
using UnityEngine;

namespace mobi.garnodor.ui
{
    public class WeaponStoreButtonController : MonoBehaviour
    {
        private GameObject freeImage;

        private data.GameDataController gd;

        private void Start()
        {
            freeImage = transform.Find("Panel/StoreIcon/FreeBg").gameObject;
            gd = data.GameDataController.Instance;
        }

        private void Update()
        {
            // The badge needs all three conditions: an ad is available, the maximum merge level is
            // above 4, and the ad-purchase wait time has already passed in local time.
            freeImage.SetActive(Ad.Instance.IsAdAvailable() && gd.persistentData.playerData.maxMergeLevel > 4 &&
                                gd.persistentData.timestampData.buyWeaponWithAdTime < DateTime.Now);
        }
    }
}

/*
 * Keeps a weapon's level label at a fixed 45-degree tilt in world space every frame and places it
 * according to the slot. The label uses a default offset while the weapon is not on a platform; on
 * a platform it uses the text position stored in that platform slot's static data.
 */
using TMPro;
using UnityEngine;
using mobi.garnodor.data;

namespace mobi.garnodor
{
    public class WeaponTextRotationController : MonoBehaviour
    {
        private static readonly Vector3 Rot        = new Vector3(45, 0, 0);
        private static readonly Vector3 DefaultPos = new Vector3(-1, 4.59f, -4.72f);

        private MeshRenderer bg;
        private GameDataController gd;
        private Vector3 platformPos;
        private TextMeshPro text;
        private WeaponController weaponController;

        private void Start()
        {
            weaponController = GetComponentInParent<WeaponController>();
            gd               = GameDataController.Instance;
            text             = transform.Find("Text").GetComponent<TextMeshPro>();
            bg               = transform.Find("Flag").GetComponent<MeshRenderer>();
        }

        private void Update()
        {
            // The world rotation is reset every frame, so the weapon's own rotation, including the
            // fixed drag rotation, never turns the label.
            transform.rotation = Quaternion.Euler(Rot);

            if (!weaponController.WeaponInstanceData.IsOnPlatform())
            {
                transform.localPosition = DefaultPos;
                return;
            }

            var slot                                     = gd.staticData.GetPlatformSlotDataById(weaponController.WeaponInstanceData.slotId);
            // The slot's textPosX and textPosY go to local x and z, with y held at 0.
            transform.localPosition = new Vector3(slot.textPosX, 0, slot.textPosY);
        }
    }
}

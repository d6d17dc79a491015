// The typed commands of the start: each drives the engine stand-in (pointer, keys, frames) as a player would,
// and `show` prints the screen as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using mobi.garnodor;
using mobi.garnodor.data;
using mobi.garnodor.screen;
using mobi.garnodor.ui;
using TMPro;
using Unity.Notifications.Android;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public class Commands
    {
        const string Usage = "commands: show | click NAME[#N] | set NAME VALUE | drag FROM TO|trash | tap [SLOT|chest] | " +
                             "key NAME[+NAME] | wait SECONDS | pause | resume | quit";

        readonly TextWriter output;
        readonly HashSet<int> seenTexts = new HashSet<int>();
        readonly List<string> errors = new List<string>();
        readonly List<string> floating = new List<string>();

        public Commands(TextWriter output) : this(output, Scene.Current)
        {
        }

        public Commands(TextWriter output, Scene scene)
        {
            this.output = output;
            Scene = scene;
        }

        public Scene Scene { get; }

        // Runs one command line; false after quit.
        public bool Run(string line)
        {
            string[] words = (line ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return true;
            }
            string arg1 = words.Length > 1 ? words[1] : null;
            string arg2 = words.Length > 2 ? words[2] : null;
            switch (words[0].ToLowerInvariant())
            {
                case "show":
                    output.Write(Show());
                    break;
                case "click" when arg1 != null:
                    Click(arg1, arg2);
                    break;
                case "set" when arg2 != null:
                    SetValue(arg1, arg2);
                    break;
                case "drag" when arg2 != null:
                    Drag(arg1, arg2);
                    break;
                case "tap":
                    Tap(arg1);
                    break;
                case "key" when arg1 != null:
                    Key(arg1);
                    break;
                case "wait" when arg1 != null && float.TryParse(arg1, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds):
                    Frames((int)Math.Round(seconds * 60f));
                    break;
                case "pause":
                    Engine.Pause(true);
                    break;
                case "resume":
                    Engine.Pause(false);
                    Frames(1);
                    break;
                case "quit":
                    Engine.Quit();
                    return false;
                default:
                    output.WriteLine("unknown command: " + line.Trim() + "\n" + Usage);
                    break;
            }
            return true;
        }

        // Runs frames at 1/60 s, collecting the error and floating texts they create.
        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Engine.Frame();
                Collect(Scene.ErrorTexts, errors, "");
                Collect(Scene.GoldTexts, floating, "gold ");
                Collect(Scene.PlayerHitTexts, floating, "tap ");
                Collect(Scene.WeaponHitTexts, floating, "hit ");
            }
        }

        void Collect(ScrollingTextContainer container, List<string> into, string kind)
        {
            foreach (Transform item in container.transform)
            {
                if (seenTexts.Add(item.gameObject.GetInstanceID()))
                {
                    TextMeshProUGUI text = item.GetComponentInChildren<TextMeshProUGUI>(true);
                    into.Add(kind + (text != null ? text.text : "?"));
                }
            }
        }

        // ---- show ----

        public string Show()
        {
            StringWriter o = new StringWriter();
            GameController g = Scene.GameController;
            EnemyController e = Scene.Enemy;
            PlayerLevelHelper xp = PlayerLevelHelper.Instance;
            o.WriteLine("gold {0} | crystals {1} | level {2} | XP {3}/{4} | DPS {5} | tap {6} | DPS meter {7}",
                g.GoldText.text, g.CrystalText.text, g.LevelText.text, xp ? xp.CurrentXp : 0, xp ? xp.XpOfLevel : 0,
                g.WeaponsDpsText.text, g.TapDamageText.text, Scene.DpsMeter.DpsMeterText.text);
            string boost = g.SpeedBoostDurationText.gameObject.activeInHierarchy ? g.SpeedBoostDurationText.text : "off";
            string bossTimer = e.BossTimeBar.gameObject.activeInHierarchy ? e.BossTimerText.text : "-";
            o.WriteLine("enemy {0} | HP {1} | pack {2} | {3} | boss timer {4} | speed boost {5}",
                e.EnemyNameText.text, e.EnemyHealthText.text, e.PackProgressText.text, e.CurBossLevelText.text, bossTimer, boost);
            GameDataController gd = GameDataController.Instance;
            if (gd && gd.persistentData != null)
            {
                o.WriteLine("merge:    " + Slots(gd, gd.persistentData.MergeSlots, gd.staticData.mergeSlots));
                o.WriteLine("platform: " + Slots(gd, gd.persistentData.PlatformSlots, gd.staticData.platformSlots));
            }
            o.WriteLine("hud: " + Buttons(Scene.Hud.transform));
            GiftChestController chest = FindChest();
            if (chest)
            {
                o.WriteLine("gift chest flying at x {0:0.0} (missed at 24.9): tap chest", chest.transform.position.x);
            }
            foreach (Transform screen in OpenScreens())
            {
                string title = screen.name.Replace("Screen", "");
                if (screen.GetComponent<TutorialScreenController>())
                {
                    GameObject target = TutorialScreenController.TargetObject;
                    title += " (step " + gd.persistentData.persistentPlayerData.tutorialState +
                             (target && target.activeInHierarchy ? ", target " + target.name : "") + ")";
                }
                o.WriteLine("screen {0}: {1}", title, Describe(screen));
            }
            Flush(o, "errors", errors);
            Flush(o, "floating", floating);
            foreach (AndroidNotificationIntentData n in AndroidNotificationCenter.ScheduledNotifications)
            {
                o.WriteLine("notification #{0} at {1:yyyy-MM-dd HH:mm:ss}: {2} / {3}", n.Id, n.Notification.FireTime,
                    n.Notification.Title, n.Notification.Text);
            }
            return o.ToString();
        }

        static string Slots(GameDataController gd, List<SlotInstance> slots, SlotData[] data)
        {
            List<string> parts = new List<string>();
            for (int i = 0; i < slots.Count; i++)
            {
                SlotInstance slot = slots[i];
                string what;
                if (data[i].level > gd.persistentData.playerData.playerLevel)
                {
                    what = "locked";
                }
                else if (slot.IsEmpty())
                {
                    what = "empty";
                }
                else if (!gd.persistentData.WeaponsDict.TryGetValue(slot.weaponInstanceId, out WeaponInstance w))
                {
                    what = "?";
                }
                else
                {
                    what = w.isCrateOpened ? "lv" + gd.staticData.weapons[w.typeId].level : "crate";
                }
                parts.Add(slot.instanceId + ": " + what);
            }
            return string.Join(", ", parts);
        }

        static void Flush(StringWriter o, string label, List<string> items)
        {
            if (items.Count > 0)
            {
                o.WriteLine(label + ": " + string.Join(" | ", items));
                items.Clear();
            }
        }

        // The open screens, topmost first.
        IEnumerable<Transform> OpenScreens()
        {
            Transform ui = Scene.Ui.transform;
            for (int i = ui.childCount - 1; i >= 0; i--)
            {
                if (ui.GetChild(i).gameObject.activeSelf)
                {
                    yield return ui.GetChild(i);
                }
            }
        }

        // Visible texts and buttons of a screen; instantiated items (store, rewards) one line each.
        string Describe(Transform screen)
        {
            List<string> texts = new List<string>();
            List<string> items = new List<string>();
            int locked = 0;
            Walk(screen, t =>
            {
                if (t != screen && IsItem(t))
                {
                    string buttons = Buttons(t);
                    if (buttons.Length == 0 && t.GetComponent<WeaponStoreItemController>())
                    {
                        locked++;
                    }
                    else
                    {
                        items.Add("\n    " + Texts(t) + " " + buttons);
                    }
                    return false;
                }
                TextMeshProUGUI text = t.GetComponent<TextMeshProUGUI>();
                if (text && !string.IsNullOrEmpty(text.text))
                {
                    texts.Add("\"" + text.text + "\"");
                }
                return true;
            });
            return string.Join(" ", texts) + " " + Buttons(screen, true) + string.Concat(items) +
                   (locked > 0 ? "\n    (" + locked + " more items locked)" : "");
        }

        static bool IsItem(Transform t)
        {
            return t.GetComponent<WeaponStoreItemController>() || t.GetComponent<CurrencyStoreItemController>() ||
                   t.GetComponent<DailyRewardItemController>();
        }

        static string Texts(Transform root)
        {
            List<string> texts = new List<string>();
            Walk(root, t =>
            {
                TextMeshProUGUI text = t.GetComponent<TextMeshProUGUI>();
                if (text && !string.IsNullOrEmpty(text.text))
                {
                    texts.Add(text.text);
                }
                return true;
            });
            return string.Join(" / ", texts);
        }

        // Active buttons and controls: NAME, NAME#N when the name repeats, (off) when not interactable.
        string Buttons(Transform root, bool skipItems = false)
        {
            List<string> names = new List<string>();
            Walk(root, t =>
            {
                if (skipItems && t != root && IsItem(t))
                {
                    return false;
                }
                Selectable control = t.GetComponent<Selectable>();
                if (control)
                {
                    List<GameObject> same = FindAll(t.name);
                    int index = same.IndexOf(t.gameObject) + 1;
                    string value = control is Slider slider ? "=" + slider.value.ToString(CultureInfo.InvariantCulture)
                        : control is TMP_Dropdown dropdown ? "=" + dropdown.value
                        : control is Toggle toggle ? (toggle.isOn ? "=on" : "=off") : "";
                    names.Add("[" + t.name + (index > 1 ? "#" + index : "") + value + (control.interactable ? "" : " (off)") + "]");
                }
                return true;
            });
            return string.Join(" ", names);
        }

        // Depth first over active objects; the visitor returns false to skip a subtree.
        static void Walk(Transform t, Func<Transform, bool> visit)
        {
            if (!t.gameObject.activeInHierarchy || !visit(t))
            {
                return;
            }
            foreach (Transform child in t)
            {
                Walk(child, visit);
            }
        }

        // Active objects of that name: the open screens first (topmost first), then the rest of the canvas.
        public List<GameObject> FindAll(string name)
        {
            List<GameObject> found = new List<GameObject>();
            foreach (Transform screen in OpenScreens())
            {
                Walk(screen, t =>
                {
                    if (t.name == name)
                    {
                        found.Add(t.gameObject);
                    }
                    return true;
                });
            }
            Walk(Scene.Canvas, t =>
            {
                if (t.name == name && !found.Contains(t.gameObject))
                {
                    found.Add(t.gameObject);
                }
                return t != Scene.Ui.transform;
            });
            return found;
        }

        // NAME, NAME#N or NAME N: the Nth active object of that name with a control, or null (printing why).
        public T Find<T>(string name, string index = null) where T : Component
        {
            int hash = name.IndexOf('#');
            if (hash > 0)
            {
                index = name.Substring(hash + 1);
                name = name.Substring(0, hash);
            }
            int n = 1;
            if (index != null && (!int.TryParse(index, out n) || n < 1))
            {
                output.WriteLine("bad index: " + index);
                return null;
            }
            List<GameObject> all = FindAll(name);
            T found = all.Count >= n ? all[n - 1].GetComponent<T>() : null;
            if (!found)
            {
                output.WriteLine(all.Count >= n ? name + " is not a " + typeof(T).Name : "no active " + name + (n > 1 ? " #" + n : ""));
                return null;
            }
            return found;
        }

        // ---- input commands ----

        void Click(string name, string index)
        {
            Selectable control = Find<Selectable>(name, index);
            if (!control)
            {
                return;
            }
            if (!control.interactable)
            {
                output.WriteLine(name + " is not interactable");
                return;
            }
            if (control is Button button)
            {
                button.onClick.Invoke();
            }
            else if (control is Toggle toggle)
            {
                toggle.isOn = !toggle.isOn;
            }
            else
            {
                output.WriteLine(name + " is not a button or toggle (use set)");
                return;
            }
            Frames(1);
        }

        void SetValue(string name, string value)
        {
            Selectable control = Find<Selectable>(name);
            if (!control)
            {
                return;
            }
            if (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float number))
            {
                output.WriteLine("not a number: " + value);
                return;
            }
            if (control is Slider slider)
            {
                slider.value = number;
            }
            else if (control is TMP_Dropdown dropdown)
            {
                dropdown.value = (int)number;
            }
            else
            {
                output.WriteLine(name + " is not a slider or dropdown");
                return;
            }
            Frames(1);
        }

        void Drag(string from, string to)
        {
            GameDataController gd = GameDataController.Instance;
            SlotInstance source = Slot(from);
            if (source == null)
            {
                return;
            }
            if (source.IsEmpty() || !gd.persistentData.WeaponsDict.TryGetValue(source.weaponInstanceId, out WeaponInstance weapon) ||
                !weapon.model)
            {
                output.WriteLine("no weapon in slot " + from + (source.IsEmpty() ? "" : " (a crate)"));
                return;
            }
            Vector2 start = OnScreen(weapon.model.transform.position);
            Vector2 end;
            if (to == "trash")
            {
                end = Scene.TrashButton.transform.position;
            }
            else
            {
                SlotInstance target = Slot(to);
                if (target == null)
                {
                    return;
                }
                end = OnScreen(target.model.transform.position);
            }
            Engine.PointerDown(start);
            Frames(1);
            const int steps = 12;
            for (int i = 1; i <= steps; i++)
            {
                Engine.PointerMove(Vector2.Lerp(start, end, (float)i / steps));
                Frames(1);
            }
            Frames(2);
            Engine.PointerUp(end);
            Frames(1);
        }

        void Tap(string target)
        {
            Vector2 point;
            if (target == null)
            {
                point = Scene.SkyPoint;
            }
            else if (target == "chest")
            {
                GiftChestController chest = FindChest();
                if (!chest)
                {
                    output.WriteLine("no gift chest in sight");
                    return;
                }
                point = OnScreen(chest.transform.position);
            }
            else
            {
                // A slot id, or "crate" for the first crate in the merge area.
                SlotInstance slot = target == "crate"
                    ? GameDataController.Instance.persistentData.MergeSlots.FirstOrDefault(m => m.model && m.model.GetComponentInChildren<CrateController>())
                    : Slot(target);
                if (slot == null && target != "crate")
                {
                    return;
                }
                CrateController crate = slot != null ? slot.model.GetComponentInChildren<CrateController>() : null;
                if (!crate)
                {
                    output.WriteLine("no crate " + (slot != null ? "in slot " : "") + target);
                    return;
                }
                point = OnScreen(crate.transform.position + Vector3.up);
            }
            Engine.PointerDown(point);
            Frames(1);
            Engine.PointerUp(point);
            Frames(1);
        }

        void Key(string names)
        {
            foreach (string name in names.Split('+'))
            {
                if (!Enum.TryParse(name, true, out KeyCode key) || key == KeyCode.None)
                {
                    output.WriteLine("unknown key: " + name + " (" + string.Join(", ", Enum.GetNames(typeof(KeyCode)).Skip(1)) + ")");
                    return;
                }
                Engine.HoldKey(key);
            }
            Frames(1);
        }

        static GiftChestController FindChest()
        {
            return Engine.Objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<GiftChestController>()).FirstOrDefault(c => c);
        }

        SlotInstance Slot(string id)
        {
            GameDataController gd = GameDataController.Instance;
            if (!int.TryParse(id, out int slotId) || !gd.persistentData.SlotsDict.TryGetValue(slotId, out SlotInstance slot) || !slot.model)
            {
                output.WriteLine("no slot " + id);
                return null;
            }
            return slot;
        }

        Vector2 OnScreen(Vector3 world)
        {
            Vector3 p = Scene.Camera.WorldToScreenPoint(world);
            return new Vector2(p.x, p.y);
        }
    }
}

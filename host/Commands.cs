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
    /// <summary>
    /// Turns each typed line into simulated input on the Scene: pointer presses and moves, held
    /// keys, UI callbacks and frame steps. Texts from the floating-text containers are gathered
    /// between frames and kept until the next show prints and clears them.
    /// </summary>
    public class Commands
    {
        /// <summary>
        /// Program prints this at an interactive start, and Run prints it after any unrecognised
        /// line. In "drag FROM TO|trash", TO is either a slot id or the literal word trash.
        /// </summary>
        public const string Usage = "commands: show | click NAME[#N] | set NAME VALUE | drag FROM TO|trash | tap [SLOT|crate|chest] | " +
                             "key NAME[+NAME] | wait SECONDS | pause | resume | quit";

        /// <summary>
        /// Receives the show report and every per-command message, including those from Fail.
        /// Exceptions thrown by a command go to Console.Error instead.
        /// </summary>
        readonly TextWriter output;
        /// <summary>
        /// Instance IDs of floating-text objects already recorded. A text that lives across many
        /// frames is therefore collected once, not once per frame. The set is never cleared.
        /// </summary>
        readonly HashSet<int> seenTexts = new HashSet<int>();
        /// <summary>
        /// Error texts gathered since the last show; Flush prints and empties this list.
        /// </summary>
        readonly List<string> errors = new List<string>();
        /// <summary>
        /// Gold, tap and hit texts gathered since the last show, each prefixed with its kind, for
        /// example "gold 120".
        /// </summary>
        readonly List<string> floating = new List<string>();

        public Commands(TextWriter output, Scene scene)
        {
            this.output = output;
            Scene = scene;
        }

        public Scene Scene { get; }

        static GameDataController Data => GameDataController.Instance;

        // Runs one command line; false after quit.
        public bool Run(string line)
        {
            // A null separator splits on any whitespace, and RemoveEmptyEntries drops repeated
            // spaces. A null or blank line yields an empty array, which reaches the "" case and
            // does nothing.
            string[] w = (line ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // Missing arguments stay null so the case guards below can reject them. Words after
            // the third are ignored.
            string a1 = w.Length > 1 ? w[1] : null, a2 = w.Length > 2 ? w[2] : null;
            try
            {
                // Only the verb is lower-cased; names keep their case. A case whose guard fails,
                // such as "click" with no name, falls through to default and prints the usage.
                switch (w.Length > 0 ? w[0].ToLowerInvariant() : "")
                {
                    case "": break;
                    case "show": output.Write(Show()); break;
                    case "click" when a1 != null: Click(a1, a2); break;
                    // The third word becomes the value and no separate index is passed. "set
                    // NAME#2 VALUE" still selects the second match, because Find splits the #2 off
                    // the name.
                    case "set" when a2 != null: Click(a1, null, a2); break;
                    case "drag" when a2 != null: Drag(a1, a2); break;
                    case "tap": Tap(a1); break;
                    case "key" when a1 != null: Key(a1); break;
                    // Seconds become 60-per-second frames, rounded to nearest: 2.5 gives 150
                    // frames and 0.01 gives 1. A negative value runs no frames, and an unparsable
                    // one falls to default.
                    case "wait" when float.TryParse(a1, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds):
                        Frames((int)Math.Round(seconds * 60f));
                        break;
                    case "pause": Engine.Pause(true); break;
                    // After unpausing, one frame is run so the resumed state is stepped before the
                    // next command.
                    case "resume": Engine.Pause(false); Frames(1); break;
                    // Returning false is the only way Run signals Program to stop reading input.
                    case "quit": Engine.Quit(); return false;
                    // line cannot be null here, because an empty word array never reaches this
                    // case.
                    default: output.WriteLine("unknown command: " + line.Trim() + "\n" + Usage); break;
                }
            }
            catch (Exception e)
            {
                // As Unity's event system does with a throwing UI handler: logged, and the game goes on.
                Console.Error.WriteLine(e.GetType().Name + ": " + e.Message + Environment.NewLine + e.StackTrace);
            }
            // Also returned after a command that threw, so one failing command does not end the
            // session.
            return true;
        }

        // Runs frames at 1/60 s, collecting the error and floating texts they create.
        public void Frames(int count)
        {
            // The containers are scanned after every single frame, not once per batch. Texts that
            // appear and vanish within a long wait are still caught.
            for (int i = 0; i < count; i++)
            {
                Engine.Frame();
                Collect(Scene.ErrorTexts, errors, "");
                Collect(Scene.GoldTexts, floating, "gold ");
                Collect(Scene.PlayerHitTexts, floating, "tap ");
                Collect(Scene.WeaponHitTexts, floating, "hit ");
            }
        }

        /// <summary>
        /// Each new child of the container is recorded once, keyed by its instance ID. Its text
        /// comes from the first TextMeshProUGUI below it, inactive ones included. With no text
        /// component, only the kind prefix is added, since a null text concatenates as empty.
        /// </summary>
        void Collect(ScrollingTextContainer container, List<string> into, string kind)
        {
            foreach (Transform item in container.transform)
            {
                if (seenTexts.Add(item.gameObject.GetInstanceID()))
                    into.Add(kind + item.GetComponentInChildren<TextMeshProUGUI>(true)?.text);
            }
        }

        // ---- show ----

        public string Show()
        {
            // Builds the whole report as text: two status lines, both slot rows, the HUD, the
            // chest, each open screen, the pending texts and the scheduled notifications.
            StringWriter o = new StringWriter();
            GameController g = Scene.GameController;
            EnemyController e = Scene.Enemy;
            // This may be absent; Unity's object-to-bool test then makes both XP figures print as
            // 0.
            PlayerLevelHelper xp = PlayerLevelHelper.Instance;
            o.WriteLine("gold {0} | crystals {1} | level {2} | XP {3}/{4} | DPS {5} | tap {6} | DPS meter {7}",
                g.GoldText.text, g.CrystalText.text, g.LevelText.text, xp ? xp.CurrentXp : 0, xp ? xp.XpOfLevel : 0,
                g.WeaponsDpsText.text, g.TapDamageText.text, Scene.DpsMeter.DpsMeterText.text);
            // The boss timer prints "-" while its bar is hidden, and the speed boost prints "off"
            // while its duration text is hidden.
            o.WriteLine("enemy {0} | HP {1} | pack {2} | {3} | boss timer {4} | speed boost {5}",
                e.EnemyNameText.text, e.EnemyHealthText.text, e.PackProgressText.text, e.CurBossLevelText.text,
                e.BossTimeBar.gameObject.activeInHierarchy ? e.BossTimerText.text : "-",
                g.SpeedBoostDurationText.gameObject.activeInHierarchy ? g.SpeedBoostDurationText.text : "off");
            PersistentData saved = Data.persistentData;
            // Saved slots and static slot data are paired by position; see Slots.
            o.WriteLine("merge:    " + Slots(saved.MergeSlots, Data.staticData.mergeSlots));
            o.WriteLine("platform: " + Slots(saved.PlatformSlots, Data.staticData.platformSlots));
            Transform hud = Scene.Hud.transform;
            // The store path is a fixed chain of child names; the FreeBg object on it exists only
            // to be checked here. If any link in that path is renamed, Find returns null and show
            // throws.
            o.WriteLine("hud: " + Buttons(hud) + " | buy " + g.BuyWeaponNameText.text + " for " + g.BuyWeaponCostText.text +
                        " | spin " + Texts(hud.Find("DailySpinButton"), " ", false) +
                        (hud.Find("WeaponStoreButton/Panel/StoreIcon/FreeBg").gameObject.activeInHierarchy ? " | store: free" : ""));
            GiftChestController chest = FindChest();
            if (chest)
                o.WriteLine("gift chest flying by (tap chest)");
            // Each open screen gets one line, with "Screen" removed from its object name to form
            // the title.
            foreach (Transform screen in OpenScreens())
            {
                string title = screen.name.Replace("Screen", "");
                // On the tutorial screen, the title adds the saved tutorial step and, if it is
                // active, the object the tutorial points at.
                if (screen.GetComponent<TutorialScreenController>())
                {
                    GameObject target = TutorialScreenController.TargetObject;
                    title += " (step " + saved.persistentPlayerData.tutorialState +
                             (target && target.activeInHierarchy ? ", target " + target.name : "") + ")";
                }
                o.WriteLine("screen " + title + ": " + Describe(screen));
            }
            // Each show prints pending texts once: Flush empties the lists right after writing
            // them.
            Flush(o, "errors", errors);
            Flush(o, "floating", floating);
            foreach (AndroidNotificationIntentData n in AndroidNotificationCenter.ScheduledNotifications)
            {
                o.WriteLine("notification #{0} at {1:yyyy-MM-dd HH:mm:ss}: {2} / {3}", n.Id, n.Notification.FireTime,
                    n.Notification.Title, n.Notification.Text);
            }
            return o.ToString();
        }

        // id: lvN (weapon level), crate, empty or locked (above the player's level).
        static string Slots(List<SlotInstance> slots, SlotData[] data)
        {
            PersistentData saved = Data.persistentData;
            return string.Join(", ", slots.Select((slot, i) => slot.instanceId + ": " +
                (data[i].level > saved.playerData.playerLevel ? "locked"
                    : slot.IsEmpty() ? "empty"
                    : !saved.WeaponsDict.TryGetValue(slot.weaponInstanceId, out WeaponInstance w) ? "?"
                    : w.isCrateOpened ? "lv" + Data.staticData.weapons[w.typeId].level : "crate")));
        }

        /// <summary>
        /// Prints the label line only when there are items, but clears the list either way.
        /// </summary>
        static void Flush(StringWriter o, string label, List<string> items)
        {
            if (items.Count > 0)
                o.WriteLine(label + ": " + string.Join(" | ", items));
            items.Clear();
        }

        // The open screens, topmost first.
        IEnumerable<Transform> OpenScreens()
        {
            // Later siblings draw on top, so walking backwards gives the topmost screen first.
            // Only each screen's own active flag is checked.
            Transform ui = Scene.Ui.transform;
            for (int i = ui.childCount - 1; i >= 0; i--)
            {
                if (ui.GetChild(i).gameObject.activeSelf)
                    yield return ui.GetChild(i);
            }
        }

        // Visible texts and controls; the instantiated items (store, rewards) one line each.
        string Describe(Transform screen)
        {
            // Store, currency and daily-reward items each get their own indented line. Store items
            // with no active control are only counted.
            List<string> items = new List<string>();
            int locked = 0;
            Walk(screen, t =>
            {
                // Returning true lets the walk go deeper through the screen and its plain
                // children. Returning false at an item stops the walk there, so nested parts of an
                // item are never listed as separate items.
                if (t == screen || !IsItem(t))
                    return true;
                string buttons = Buttons(t);
                // A weapon store item showing no active button is counted in the "locked" tally
                // instead of getting a line.
                if (buttons.Length == 0 && t.GetComponent<WeaponStoreItemController>())
                    locked++;
                else
                    items.Add("\n    " + Texts(t, " / ", false) + " " + buttons);
                return false;
            });
            // The screen's own quoted texts and controls come first. Both helpers stop at items,
            // so item content appears only on the item lines.
            return Texts(screen, " ", true) + " " + Buttons(screen) + string.Concat(items) +
                   (locked > 0 ? "\n    (" + locked + " more items locked)" : "");
        }

        /// <summary>
        /// Marks the instantiated item roots that Describe, Texts and Buttons treat as separate
        /// units.
        /// </summary>
        static bool IsItem(Transform t) => t.GetComponent<WeaponStoreItemController>() || t.GetComponent<CurrencyStoreItemController>() ||
                                           t.GetComponent<DailyRewardItemController>();

        /// <summary>
        /// Collects non-empty texts in depth-first order. In quoted mode, used for screens, the
        /// walk does not enter items other than the root. In unquoted mode, used for items and the
        /// spin button, it enters everything.
        /// </summary>
        static string Texts(Transform root, string separator, bool quoted)
        {
            List<string> texts = new List<string>();
            Walk(root, t =>
            {
                TextMeshProUGUI text = t.GetComponent<TextMeshProUGUI>();
                if (text && !string.IsNullOrEmpty(text.text))
                    texts.Add(quoted ? "\"" + text.text + "\"" : text.text);
                return t == root || !quoted || !IsItem(t);
            });
            return string.Join(separator, texts);
        }

        // Active controls: [NAME], NAME#N when the name repeats, =value for sliders/dropdowns/toggles, (off) when not interactable.
        string Buttons(Transform root)
        {
            // Controls inside an item are skipped unless the root is itself an item, so a screen
            // never repeats its items' buttons.
            List<string> names = new List<string>();
            Walk(root, t =>
            {
                if (t != root && IsItem(t) && !IsItem(root))
                    return false;
                Selectable c = t.GetComponent<Selectable>();
                if (c)
                {
                    // The number is the control's 1-based place among active objects of the same
                    // name in FindAll order. It therefore matches what "click NAME#N" resolves to.
                    // The first match and a control not in FindAll both get index ≤ 1, so no
                    // suffix is printed.
                    int index = FindAll(t.name).IndexOf(t.gameObject) + 1;
                    // Slider values use the invariant culture so they read back correctly through
                    // set; dropdowns print their option index.
                    string value = c is Slider s ? "=" + s.value.ToString(CultureInfo.InvariantCulture)
                        : c is TMP_Dropdown d ? "=" + d.value : c is Toggle g ? (g.isOn ? "=on" : "=off") : "";
                    names.Add("[" + t.name + (index > 1 ? "#" + index : "") + value + (c.interactable ? "" : " (off)") + "]");
                }
                return true;
            });
            return string.Join(" ", names);
        }

        // Depth first over active objects; the visitor returns false to skip a subtree.
        static void Walk(Transform t, Func<Transform, bool> visit)
        {
            // An inactive object is skipped together with its subtree, even when it is the
            // starting root.
            if (!t.gameObject.activeInHierarchy || !visit(t))
                return;
            foreach (Transform child in t)
                Walk(child, visit);
        }

        // Active objects of that name: in the open screens first (topmost first), then in the rest of the canvas.
        public List<GameObject> FindAll(string name)
        {
            // Open screens are searched first, topmost first, and then the whole canvas. On the
            // canvas pass the walk stops at the UiController, so screen contents come only from
            // the first pass. Contains keeps duplicates out.
            List<GameObject> found = new List<GameObject>();
            foreach (Transform root in OpenScreens().Append(Scene.Canvas))
            {
                Walk(root, t =>
                {
                    if (t.name == name && !found.Contains(t.gameObject))
                        found.Add(t.gameObject);
                    return t != Scene.Ui.transform;
                });
            }
            return found;
        }

        // NAME, NAME#N or NAME N: the control on the Nth active object of that name, or null (saying why).
        public T Find<T>(string name, string index = null) where T : Component
        {
            // Only a '#' after the first character splits the name, so a name starting with '#' is
            // taken whole. The suffix overrides any index argument: "WatchAdButton#2" becomes
            // WatchAdButton with index "2".
            int hash = name.IndexOf('#');
            if (hash > 0)
            {
                index = name.Substring(hash + 1);
                name = name.Substring(0, hash);
            }
            int n = 1;
            // Without an index, n stays 1. An index that is not a positive integer fails before
            // any search.
            if (index != null && (!int.TryParse(index, out n) || n < 1))
                return Fail<T>("bad index: " + index);
            List<GameObject> all = FindAll(name);
            T found = all.Count >= n ? all[n - 1].GetComponent<T>() : null;
            // The message tells apart "the Nth object exists but lacks this component" from "fewer
            // than N active objects have that name".
            return found ? found : Fail<T>(all.Count >= n ? name + " is not a " + typeof(T).Name : "no active " + name + (n > 1 ? " #" + n : ""));
        }

        /// <summary>
        /// Writes the message and returns null, so callers can fail in one expression with ?? or
        /// return.
        /// </summary>
        T Fail<T>(string message) where T : class
        {
            output.WriteLine(message);
            return null;
        }

        // ---- input ----

        // click: a button's onClick, or a toggle's isOn flipped, as a tap on it does; set: a slider's or dropdown's value.
        // Then one frame.
        void Click(string name, string index, string value = null)
        {
            // For set, the index argument is dropped; only a NAME#N suffix picks a later match.
            Selectable control = Find<Selectable>(name, value == null ? index : null);
            float number = 0f;
            // Find has already printed the reason, and no frame runs in this case.
            if (!control)
                return;
            // The value is parsed first, then interactability is checked, so a bad number is
            // reported even on a disabled control.
            if (value != null && !float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                output.WriteLine("not a number: " + value);
            else if (!control.interactable)
                output.WriteLine(name + " is not interactable");
            else if (value == null && control is Button button)
                button.onClick.Invoke();
            else if (value == null && control is Toggle toggle)
                toggle.isOn = !toggle.isOn;
            else if (value != null && control is Slider slider)
                slider.value = number;
            else if (value != null && control is TMP_Dropdown dropdown)
                dropdown.value = (int)number;
            else
                output.WriteLine(name + (value == null ? " is not a button or toggle (use set)" : " is not a slider or dropdown"));
            // One frame runs after every outcome here, including the messages, so handlers
            // triggered by the click are stepped.
            Frames(1);
        }

        // Press on the weapon in slot FROM, move over several frames, hold over the target, release.
        void Drag(string from, string to)
        {
            // The word trash means no target slot. Slot prints "no slot" for an id that does not
            // resolve.
            SlotInstance source = Slot(from), target = to == "trash" ? null : Slot(to);
            if (source == null || (target == null && to != "trash"))
                return;
            // A non-empty slot whose weapon is missing or has no live model is reported as a
            // crate.
            if (source.IsEmpty() || !Data.persistentData.WeaponsDict.TryGetValue(source.weaponInstanceId, out WeaponInstance weapon) || !weapon.model)
            {
                output.WriteLine("no weapon in slot " + from + (source.IsEmpty() ? "" : " (a crate)"));
                return;
            }
            // The press goes 1.5 units above the weapon origin, the centre of the pick collider
            // SceneBuilder puts on each weapon model.
            Vector2 start = OnScreen(weapon.model.transform.position + Vector3.up * 1.5f);
            // The canvas is screen space, so the trash button's position already is a screen
            // point.
            Vector2 end = target != null ? OnScreen(target.model.transform.position) : (Vector2)Scene.TrashButton.transform.position;
            Engine.PointerDown(start);
            Frames(1);
            // Twelve moves at i/12 (1/12, 2/12 … 1) end exactly on the target. With the press
            // frame, two hold frames and the release frame, a drag takes 16 frames.
            for (int i = 1; i <= 12; i++)
            {
                Engine.PointerMove(Vector2.Lerp(start, end, i / 12f));
                Frames(1);
            }
            Frames(2);
            Engine.PointerUp(end);
            Frames(1);
        }

        // Nothing: the sky (a tap shot); chest: the gift chest; crate: the first crate; a slot id: its crate.
        void Tap(string target)
        {
            // Stays null when no target is given, which makes the tap go to the sky point.
            Component hit = null;
            if (target == "chest")
                hit = FindChest() ?? Fail<GiftChestController>("no gift chest in sight");
            else if (target == "crate")
                hit = Data.persistentData.MergeSlots.Select(m => m.model ? m.model.GetComponentInChildren<CrateController>() : null)
                    .FirstOrDefault(c => c) ?? Fail<CrateController>("no crate");
            else if (target != null)
            {
                SlotInstance slot = Slot(target);
                // When Slot fails it has already printed the reason, so hit stays null and nothing
                // else is said.
                hit = slot == null ? null : slot.model.GetComponentInChildren<CrateController>() ?? Fail<CrateController>("no crate in slot " + target);
            }
            // A named target that was not found cancels the tap; only a tap with no target falls
            // back to the sky.
            if (target != null && !hit)
                return;
            // One unit above the object's origin: inside the crate box, which spans 0 to 2.5
            // upward, and inside the chest's 3-unit box.
            Vector2 point = hit ? OnScreen(hit.transform.position + Vector3.up) : Scene.SkyPoint;
            Engine.PointerDown(point);
            Frames(1);
            Engine.PointerUp(point);
            Frames(1);
        }

        // Keys held together for one frame, e.g. key F, key Space+Keypad3.
        void Key(string names)
        {
            // Each key is held as soon as it parses. An unknown name stops the command before any
            // frame runs and lists every KeyCode name but the first.
            foreach (string name in names.Split('+'))
            {
                if (!Enum.TryParse(name, true, out KeyCode key) || key == KeyCode.None)
                {
                    output.WriteLine("unknown key: " + name + " (" + string.Join(", ", Enum.GetNames(typeof(KeyCode)).Skip(1)) + ")");
                    return;
                }
                Engine.HoldKey(key);
            }
            // All the named keys are held together for this single frame.
            Frames(1);
        }

        // The gift chest, while it is in sight (it leaves the screen a little before it counts as missed).
        GiftChestController FindChest() => Engine.Objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<GiftChestController>())
            .FirstOrDefault(c => c && OnScreen(c.transform.position).x < Screen.width);

        /// <summary>
        /// Succeeds only if the id is an integer present in SlotsDict and that slot has a live
        /// model; otherwise it prints "no slot".
        /// </summary>
        SlotInstance Slot(string id)
        {
            bool found = int.TryParse(id, out int slotId) && Data.persistentData.SlotsDict.TryGetValue(slotId, out SlotInstance slot) && slot.model;
            return found ? Data.persistentData.SlotsDict[slotId] : Fail<SlotInstance>("no slot " + id);
        }

        /// <summary>
        /// The depth component from WorldToScreenPoint is dropped in the conversion to Vector2.
        /// </summary>
        Vector2 OnScreen(Vector3 world) => Scene.Camera.WorldToScreenPoint(world);
    }
}

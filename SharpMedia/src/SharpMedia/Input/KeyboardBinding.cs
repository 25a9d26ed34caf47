/*
 * Stores a command of any type with up to two key bindings, each a key plus modifier flags, and
 * formats them for display. AssignKey fills the two slots in order. The string members spell the
 * modifiers as Ctrl, Alt, Shift in that order, joined by plus signs.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace SharpMedia.Input
{
    public class KeyboardBinding<T>
    {
        public T Command { get; set; }
        public Keys Primary { get; set; }
        public Keys PrimaryMods { get; set; }
        public Keys Secondary { get; set; }
        public Keys SecondaryMods { get; set; }

        /// <summary>
        /// Both keys start at Keys.None, which AssignKey treats as an empty slot. The modifier
        /// properties default to zero, which is the same value.
        /// </summary>
        public KeyboardBinding()
        {
            Primary = Keys.None;
            Secondary = Keys.None;
        }

        public KeyboardBinding(T command)
            : this()
        {
            Command = command;
        }

        /// <summary>
        /// Fills Secondary only when Primary is set and Secondary is empty, and ignores a repeat of
        /// the primary combination. Otherwise it overwrites Primary and clears Secondary. Example:
        /// assigning A, then B, then C gives A/None, then A/B, then C/None.
        /// </summary>
        public void AssignKey(Keys newKey, Keys mods)
        {
            if (Primary != Keys.None && Secondary == Keys.None)
            {
                if (newKey == Primary && mods == PrimaryMods)
                    return;

                Secondary = newKey;
                SecondaryMods = mods;
            }
            else
            {
                Primary = newKey;
                PrimaryMods = mods;

                Secondary = Keys.None;
                SecondaryMods = Keys.None;
            }
        }

        public override string ToString()
        {
            List<string> mods = new List<string>(3);

            if ((PrimaryMods & Keys.Control) == Keys.Control)
                mods.Add("Ctrl");
            if ((PrimaryMods & Keys.Alt) == Keys.Alt)
                mods.Add("Alt");
            if ((PrimaryMods & Keys.Shift) == Keys.Shift)
                mods.Add("Shift");
            // Example: PrimaryMods Control|Shift with Primary S gives "Ctrl+Shift+S". With no
            // modifiers only the key name is used, so an empty slot prints None.
            string pri = mods.Count > 0 ? string.Join("+", mods.ToArray()) + "+" + Primary : Primary.ToString();

            mods.Clear();

            if ((SecondaryMods & Keys.Control) == Keys.Control)
                mods.Add("Ctrl");
            if ((SecondaryMods & Keys.Alt) == Keys.Alt)
                mods.Add("Alt");
            if ((SecondaryMods & Keys.Shift) == Keys.Shift)
                mods.Add("Shift");
            string sec = mods.Count > 0 ? string.Join("+", mods.ToArray()) + "+" + Secondary : Secondary.ToString();

            // Both slots are joined with " - ", for example "Ctrl+S - None".
            return pri + " - " + sec;
        }

        /// <summary>
        /// Uses the same formatting as the first half of ToString, exposed separately for the
        /// primary slot.
        /// </summary>
        public string PrimaryString
        {
            get
            {
                List<string> mods = new List<string>(3);

                if ((PrimaryMods & Keys.Control) == Keys.Control)
                    mods.Add("Ctrl");
                if ((PrimaryMods & Keys.Alt) == Keys.Alt)
                    mods.Add("Alt");
                if ((PrimaryMods & Keys.Shift) == Keys.Shift)
                    mods.Add("Shift");

                return mods.Count > 0 ? string.Join("+", mods.ToArray()) + "+" + Primary : Primary.ToString();
            }
        }

        public string SecondaryString
        {
            get
            {
                List<string> mods = new List<string>(3);

                if ((SecondaryMods & Keys.Control) == Keys.Control)
                    mods.Add("Ctrl");
                if ((SecondaryMods & Keys.Alt) == Keys.Alt)
                    mods.Add("Alt");
                if ((SecondaryMods & Keys.Shift) == Keys.Shift)
                    mods.Add("Shift");

                return mods.Count > 0 ? string.Join("+", mods.ToArray()) + "+" + Secondary : Secondary.ToString();
            }
        }
    }
}

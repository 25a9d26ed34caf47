/*
 * Keyboard binding that maps a key plus modifier flags to a HUD command. The modifiers are
 * serialized as an XML attribute, and ToString builds a readable shortcut such as "Ctrl+Shift+S".
 */
using System.Windows.Forms;
using Velravan.SimpleHUD;
using System.Xml.Serialization;

namespace SharpMedia.Input
{
    public class KeyboardCommand : InputCommand
    {
        private Keys key;
        private Keys modifiers;

        /// <summary>
        /// XmlSerializer needs a parameterless constructor so it can create the instance before
        /// setting its properties.
        /// </summary>
        public KeyboardCommand()
        {
        }

        public KeyboardCommand(Keys key, Keys modifiers, HUDCommands command)
        {
            this.key = key;
            this.command = command;
            this.modifiers = modifiers;
        }

        public Keys KeyboardKey
        {
            get
            {
                return key;
            }
            set
            {
                key = value;
            }
        }
        [XmlAttribute("modifiers")]
        public Keys Modifiers
        {
            get
            {
                return modifiers;
            }
            set
            {
                modifiers = value;
            }
        }

        /// <summary>
        /// Only the key code is returned and the modifiers are left out, so Ctrl+S and plain S give
        /// the same Key.
        /// </summary>
        public override int Key
        {
            get { return (int)key; }
        }

        /// <summary>
        /// The prefix is built in a fixed order: Ctrl, Shift, Alt. For example, modifiers
        /// Control|Shift with key S gives "Ctrl+Shift+S", and no modifiers gives just "S".
        /// </summary>
        public override string ToString()
        {
            string mdr = "";
            // Modifiers are a flag combination, so each one is tested by masking rather than by
            // equality.
            if ((modifiers & Keys.Control) == Keys.Control)
            {
                mdr = "Ctrl+";
            }
            if ((modifiers & Keys.Shift) == Keys.Shift)
            {
                mdr += "Shift+";
            }
            if ((modifiers & Keys.Alt) == Keys.Alt)
            {
                mdr += "Alt+";
            }

            return mdr + KeyboardKey;
        }
    }
}

using System;
using System.Linq;
using System.Windows.Forms;
using Velravan.SimpleHUD;
using Velravan.Utilities;

namespace SharpMedia.Input
{
    /// <summary>
    /// Turns the window's key presses into commands through the bindings of input.xml, and typed
    /// characters into Keyboard commands with the character as the tag.
    /// </summary>
    public class FormInputController
    {
        public event EventHandler<CommandEventArgs> FireCommand;

        public InputSettings Settings { get; private set; }

        private bool bound;

        /// <summary>
        /// Loads the bindings, writing the defaults to the file when it has none.
        /// </summary>
        public FormInputController(string file, Form form)
        {
            InputSettings settings;
            if (!InputSettings.TryLoadSettings(file, out settings))
                XmlSettings.saveXml(settings, file);
            Settings = settings;

            form.KeyPreview = true;
            form.KeyDown += form_KeyDown;
            form.KeyPress += form_KeyPress;
        }

        /// <summary>
        /// The command bound to a key with exactly these modifiers; the first binding wins.
        /// </summary>
        public KeyboardBinding<HUDCommands> Find(Keys key, Keys modifiers)
        {
            return Settings.Bindings.FirstOrDefault(b => key != Keys.None &&
                ((b.Primary == key && b.PrimaryMods == modifiers) || (b.Secondary == key && b.SecondaryMods == modifiers)));
        }

        void form_KeyDown(object sender, KeyEventArgs e)
        {
            KeyboardBinding<HUDCommands> binding = Find(e.KeyCode, e.Modifiers);
            // A bound key does its command alone, without also typing its character.
            bound = binding != null;
            if (bound)
            {
                e.Handled = true;
                Fire(new CommandEventArgs(binding.Command));
            }
        }

        void form_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!bound && !char.IsControl(e.KeyChar))
                Fire(new CommandEventArgs(HUDCommands.Keyboard, e.KeyChar));
            bound = false;
        }

        void Fire(CommandEventArgs e)
        {
            if (FireCommand != null)
                FireCommand(this, e);
        }
    }
}

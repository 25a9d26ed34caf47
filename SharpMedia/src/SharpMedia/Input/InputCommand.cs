/*
 * Abstract base for input bindings, each mapping an input to a HUD command. The XmlInclude
 * attributes let XmlSerializer write and read all three subclasses through this base type.
 */
using System.Xml.Serialization;
using Velravan.SimpleHUD;

namespace SharpMedia.Input
{
    [XmlInclude(typeof(MouseCommand))]
    [XmlInclude(typeof(KeyboardCommand))]
    [XmlInclude(typeof(MouseWheelCommand))]
    public abstract class InputCommand
    {
        protected HUDCommands command;

       /// <summary>
       /// Each subclass reduces its input to an int: the key code, the button value, or 1/0 for
       /// wheel up/down.
       /// </summary>
       public abstract int Key { get;}

        /// <summary>
        /// The command that the press of this button invokes
        /// </summary>

        public virtual HUDCommands Command
        {
            get
            {
                return command;
            }
            set
            {
                command = value;
            }
        }
    }
}

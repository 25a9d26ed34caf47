/*
 * Holds a TV tuner's channel list, input device and tuner input for XML serialization; the
 * availability flag is kept out of the XML and only affects the display text.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Velravan.DShowPlayer
{
    [XmlRoot("TVTuner")] 
	public class TvSettings
	{
		private List<ChannelInfo> channels = new List<ChannelInfo>();
		private InputDevice device;
		private TVPlayer.InputType tunerInput;
		private bool available;
		
		public List<ChannelInfo> Channels
		{
			get {return channels;}
			set {channels = value;}
		}

		public InputDevice Device
		{
			get{return device;}
			set{device = value;}
		}
		
		public TVPlayer.InputType TunerInput
		{
			get{return tunerInput;}
			set{tunerInput = value;}
		}
		
        /// <summary>
        /// Not serialized, so a deserialized instance reads false until code sets it.
        /// </summary>
        [XmlIgnore]
		public bool Available
		{
	        get{return available;}
	        set{available = value;}
		}
		
		public override string ToString()
		{
			// Device must be set first; an unavailable tuner shows as its name plus "
			// (Unavailable)".
			return device.Name + (available? "":" (Unavailable)");
		}
	}
}

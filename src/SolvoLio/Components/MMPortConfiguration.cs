/*
 * Maps a custom configuration section that holds three lists: port names, baud rates and time
 * zones, each stored as a string attribute. Each list is a ConfigurationElementCollection that
 * builds its typed element in CreateNewElement. Each collection's key is that element's single
 * attribute value. Options reads the section by index to fill its combo boxes, parsing baud values
 * into integers.
 */
using System.Configuration;

namespace SolvoLio.Components
{
    public class ComPortElement : ConfigurationElement
    {
        /// <summary>
        /// The attribute name in the config file is "port"; its value comes back as a string, with
        /// no parsing.
        /// </summary>
        [ConfigurationProperty("port")]
        public string Port
        {
            get { return (string)this["port"]; }
            set { this["port"] = value; }
        }
    }

    public class CommPortCollection : ConfigurationElementCollection
    {
        public ComPortElement this[int index]
        {
            get { return (ComPortElement)BaseGet(index); }
            // Replaces the entry at a position. Any existing item there is removed first, so the
            // new one takes its slot instead of pushing the old one down.
            set
            {
                if (BaseGet(index) != null)
                    BaseRemoveAt(index);
                BaseAdd(index, value);
            }
        }

        public void Add(ComPortElement service)
        {
            BaseAdd(service);
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new ComPortElement();
        }

        /// <summary>
        /// The port text itself is the key, so lookups and removals by key match on the port name.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ComPortElement)element).Port;
        }
    }

    public class BaudRateElement : ConfigurationElement
    {
        [ConfigurationProperty("baud")]
        public string Baud
        {
            get { return (string)this["baud"]; }
            set { this["baud"] = value; }
        }
    }

    public class BaudRateCollection : ConfigurationElementCollection
    {
        public BaudRateElement this[int index]
        {
            get { return (BaudRateElement)BaseGet(index); }
            set
            {
                if (BaseGet(index) != null)
                    BaseRemoveAt(index);
                BaseAdd(index, value);
            }
        }

        public void Add(BaudRateElement service)
        {
            BaseAdd(service);
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new BaudRateElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // The rate stays text here. Options calls int.Parse on it, so a non-numeric entry
            // makes that dialog fail while loading.
            return ((BaudRateElement)element).Baud;
        }
    }

    public class TimeZoneElement : ConfigurationElement
    {
        [ConfigurationProperty("zone")]
        public string Zone
        {
            get { return (string)this["zone"]; }
            set { this["zone"] = value; }
        }
    }

    public class TimeZoneCollection : ConfigurationElementCollection
    {
        public TimeZoneElement this[int index]
        {
            get { return (TimeZoneElement)BaseGet(index); }
            set
            {
                if (BaseGet(index) != null)
                    BaseRemoveAt(index);
                BaseAdd(index, value);
            }
        }

        public void Add(TimeZoneElement service)
        {
            BaseAdd(service);
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new TimeZoneElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // Keyed by the zone text, in the same way as the port and baud collections.
            return ((TimeZoneElement)element).Zone;
        }
    }

    /// <summary>
    /// Each property maps to a child element named after it, holding that list's entries.
    /// </summary>
    public class MMPortConfiguration : ConfigurationSection
    {
        [ConfigurationProperty("CommPorts")]
        public CommPortCollection CommPorts
        {
            get { return (CommPortCollection)this["CommPorts"]; }
        }

        [ConfigurationProperty("BaudRates")]
        public BaudRateCollection BaudRates
        {
            get { return (BaudRateCollection)this["BaudRates"]; }
        }

        [ConfigurationProperty("TimeZones")]
        public TimeZoneCollection TimeZones
        {
            get { return (TimeZoneCollection)this["TimeZones"]; }
        }
    }
}

/*
 * Keeps a list of named length setups, each with a dots-per-unit factor and a UnitsNet length
 * unit, plus the one chosen for use. SelectedConfiguration is excluded from XML, so after
 * deserializing it stays null until it is set. Removing the selected entry moves the selection to
 * the first remaining entry, or to null if none are left. Config raises PropertyChanged only for
 * Name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

using Util;

using UnitsNet;

namespace PluginMeasurement
{
	public class Configuration
	{
		[XmlIgnore]
		public Config SelectedConfiguration { get; set; }

		public List<Config> Configurations { get; set; }

		public int DecimalPlaces { get; set; }

		public Configuration()
		{
			Configurations = new List<Config>();
			SelectedConfiguration = null;
		}

		public Config AddConfiguration()
		{
			Config c = new Config();
			// The default name uses the current count, so with two entries the new one is Config2,
			// and names can repeat after a removal.
			c.Name = "Config" + Configurations.Count.ToString(); 
			c.DotsPerUnit = -1;
			c.Unit = UnitsNet.Units.LengthUnit.Foot;

			Configurations.Add(c);

			return c;
		}

		/// <summary>
		/// A new Config with the copied fields is added, so the caller's object is not the one
		/// stored.
		/// </summary>
		public Config AddConfiguration(Config c)
		{
			Config config = new Config();
			config.Name = c.Name; 
			config.DotsPerUnit = c.DotsPerUnit;
			config.Unit = c.Unit;

			Configurations.Add(config);

			return config;
		}

		public void RemoveConfiguration(Config c)
		{
			if (Configurations.Contains(c) == true)
			{
				Configurations.Remove(c);

				if (c == SelectedConfiguration)
				{ 
				
					if (Configurations.Count > 0)
					{
						SelectedConfiguration = Configurations[0];
					} else
					{
						SelectedConfiguration = null;
					}										
				}
			}
		}

		public class Config : INotifyPropertyChanged
		{
			string _name;

			public string Name
			{
				get
				{
					return _name;
				}

				set
				{
					// The event fires only when the name actually changes, and DotsPerUnit and
					// Unit never raise it.
					if (_name != value)
					{
						_name = value;
						OnPropertyChanged("Name");
					}
				}
			}

			public float DotsPerUnit { get; set; }

			public UnitsNet.Units.LengthUnit Unit{ get; set; }

			public event PropertyChangedEventHandler PropertyChanged;

			public Config() {
			}

			public Config(Config c)
			{
				Overwrite(c);
			}

			public void Overwrite(Config c)
			{
				Name = c.Name;
				DotsPerUnit = c.DotsPerUnit;
				Unit = c.Unit;
			}

			public override string ToString()
			{
				return Name;
			}

			protected void OnPropertyChanged(PropertyChangedEventArgs e)
			{
				if (PropertyChanged != null)
					PropertyChanged(this, e);
			}

			protected void OnPropertyChanged(string propertyName)
			{
				OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}

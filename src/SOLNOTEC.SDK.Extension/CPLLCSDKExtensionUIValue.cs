/*
 * Holds one typed value together with its label, units, an optional numeric range, an optional
 * list of allowed strings and optional saving. Attributes load the value from the saved store, and
 * properties publish the label, range, allowed list and value. The set action and the optional
 * sequence action both feed handleValue, which calls storeValue to update the property and the
 * saved store. setRange and setAvailable take effect only if called before establishProperties;
 * after that, updateRange rebuilds the value property.
 */
using System;
using System.Collections.Generic;

using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Extension
{
	/// <summary>
	/// Class of control extension values used within the driver.
	/// </summary>
	public class CPLLCSDKExtensionUIValue<T> : CPLLCSDKExtensionUIBase
	{
		private string _Label = string.Empty;
		private T _Value;
		private string _Units;
		private string _Sequence;

		public const int totalIDs = 1;

		/// <summary>
		/// Sequence action and saving are both on unless turned off before establishActions or
		/// establishAttributes.
		/// </summary>
		private bool _hasSequence = true;
		private bool _hasSave = true;

		/// <summary>
		/// Set only by setRange. _hasAvailable is true only when setAvailable was given a non-empty
		/// list.
		/// </summary>
		protected bool _hasRange { get; set; }
		protected bool _hasAvailable { get; set; }
		protected T _min { get; set; }
		protected T _max { get; set; }
		protected T _step { get; set; }
		protected List<string> _available { get; set; } = new List<string>();

		/// <summary>
		/// Value changed callback method.
		/// </summary>
		public Action<T> onValueChanged;

		public CPLLCSDKExtensionUIValue(ICPLLCOwner owner, string type, int id, string prefix)
		{
			Owner = owner;
			
			setType(type);
			instanceIndex = id;
			Prefix = prefix;
			
			// The sequence name and the label both start as the type string.
			SequenceName = type;
			Label = type;
		}

		public T Value
		{
			get
			{
				return _Value;
			}
			protected set
			{
				_Value = value;
			}
		}

		public string Label
		{
			get
			{
				return _Label;
			}
			set
			{
				_Label = value;
			}
		}

		public string Units
		{
			get
			{
				return _Units;
			}
			set
			{
				_Units = value;
			}
		}

		public string SequenceName
		{
			get
			{
				return _Sequence;
			}
			set
			{
				_Sequence = value;
			}
		}

		public bool hasSequence
		{
			get
			{
				return _hasSequence;
			}
			set
			{
				_hasSequence = value;
			}
		}

		public bool hasSave
		{
			get
			{
				return _hasSave;
			}
			set
			{
				_hasSave = value;
			}
		}
		
		public string prLabel
		{
			get
			{
				return pr("Label");
			}
		}

		public string prValue
		{
			get
			{
				return pr("Value");
			}
		}

		public string prRange
		{
			get
			{
				return pr("Range");
			}
		}

		public string prAvailable
		{
			get
			{
				return pr("Available");
			}
		}

		/// <summary>
		/// The sequence action is keyed by the extension's Id.
		/// </summary>
		public string acSequence
		{
			get
			{
				return Id;
			}
		}
		
		/// <summary>
		/// Save key made of the type and the prefix. For example, type "Volume" with prefix "Level"
		/// gives "Volume_Level".
		/// </summary>
		public string ioSave
		{
			get
			{
				return string.Format("{0}_{1}", Type, Prefix);
			}
		}
		
		public override void Dispose()
		{
			onConsole?.Invoke(Id + " - " + Prefix + " - Disposing ...");
		}

		/// <summary>
		/// Stores the range only and publishes nothing; updateRange also pushes it to the
		/// properties.
		/// </summary>
		public void setRange(T min, T max, T step)
		{
			onConsole?.Invoke(string.Format(" - {0} - {1} - setRange min:{2} max:{3} step:{4}", Id, Prefix, min, max, step));
			
			_hasRange = true;

			_min = min;
			_max = max;
			_step = step;
		}

		public void updateRange(T min, T max, T step)
		{
			onConsole?.Invoke(string.Format(" - {0} - {1} - updateRange min:{2} max:{3} step:{4}", Id, Prefix, min, max, step));
			setRange(min, max, step);
			
			// If the value property already exists, it is removed and added again, linked to the
			// range (and the allowed list when present), and the current Value is restored.
			setProperty(prRange, getDriverEntityValueRange());
			if (Owner.Properties.ContainsKey(prValue))
			{
				removeProperty(prValue);
				addProperty<T>(prValue, prRange, _hasAvailable ? prAvailable : null).Value = Value;
			}
		}

		public void setAvailable(IEnumerable<string> values)
		{
			onConsole?.Invoke(Id + " - " + Prefix + " - setAvailable.");
			// Copies the list; a null argument throws ArgumentNullException from the List
			// constructor. An empty list turns the allowed values off.
			_available = new List<string>(values);
			_hasAvailable = _available.Count > 0;
		}
		
		#region Type Methods

		public override void establishAttributes()
		{
			onConsole?.Invoke(Id + " - " + Prefix + " - establishAttributes");
			establishAttributes(Value);
		}

		public virtual void establishAttributes(T start)
		{
			onConsole?.Invoke(string.Format(" - {0} - {1} - establishAttributes start:{2} hasSave:{3}", Id, Prefix, start, hasSave));
			
			// Value takes the start value, which also serves as the default of the saved entry.
			Value = start;

			if (hasSave)
			{
				addSaved<T>(ioSave, start);
			}
		}

		public override void retrieveAttributes()
		{
			onConsole?.Invoke(string.Format(" - {0} - {1} - retrieveAttributes! hasSave:{2}", Id, Prefix, hasSave));
			
			if (hasSave)
			{
				// The current Value is the fallback when nothing is saved.
				Value = getSaved<T>(ioSave, Value);
			}
		}
		
		public override void establishProperties()
		{
			onConsole?.Invoke(string.Format(" - {0} - {1} - establishProperties _hasRange:{2} _hasAvailable:{3}", Id, Prefix, _hasRange, _hasAvailable));
			
			base.establishProperties();
			
			addProperty<string>(prLabel, null, null);
			
			string rName = null;
			string avName = null;

			// The range and allowed-list properties are created before the value property so it
			// can refer to them by name. The names stay null when a feature is unused.
			if (_hasRange)
			{
				rName = prRange;
				addProperty<DriverEntityValueRange>(prRange, null, null).Value = getDriverEntityValueRange();
			}

			if (_hasAvailable)
			{
				avName = prAvailable;
				var available = new List<DriverEntityAvailableValue>();
				foreach (var item in _available)
				{
					// The same string is passed for both arguments of each allowed value.
					available.Add(CPLLCIO.CreateAvailableValue(item, item));
				}
				addProperty<IEnumerable<DriverEntityAvailableValue>>(prAvailable, null, null).Value = available;
			}
			
			addProperty<T>(prValue, rName, avName);
		}

		// ============================================================ //

		private DriverEntityValueRange getDriverEntityValueRange()
		{
			onConsole?.Invoke(Id + " - " + Prefix + " - getDriverEntityValueRange");
			
			// A double T gives a double range; any other T goes through Convert.ToInt64, so an int
			// range of 0..100 step 5 becomes a long range. A T that Convert.ToInt64 cannot handle
			// throws.
			if (typeof(T) == typeof(double))
			{
				return new DriverEntityValueRange(Convert.ToDouble(_min), Convert.ToDouble(_max), Convert.ToDouble(_step));
			}
			
			return new DriverEntityValueRange(Convert.ToInt64(_min), Convert.ToInt64(_max), Convert.ToInt64(_step));
		}

		public override void establishActions()
		{
			onConsole?.Invoke(string.Format(" - {0} - {1} - establishActions hasSequence:{2}", Id, Prefix, hasSequence));
			
			addSetAction<T>(prValue, handleValue);
			
			// An existing sequence action is removed first, and a new one is added only when
			// hasSequence is true.
			removeAction(acSequence);
			if (hasSequence)
			{
				establishSequence();
			}
		}
		
		protected virtual void establishSequence()
		{
			onConsole?.Invoke(Id + " - " + Prefix + " - establishSequence " + SequenceName);
			addSequenceAction<T>(acSequence, SequenceName, Prefix, handleValue, Units, _hasRange ? prRange : null, _hasAvailable ? prAvailable : null);
		}

		protected virtual void handleValue(T value)
		{
			onConsole?.Invoke(string.Format(" - {0} - {1} - handleValue:{2}", Id, Prefix, value));

			// Incoming values are dropped while the extension is inactive.
			if (!isActive)
				return;

			using (Owner.Base.PropertyChangeTracker.StartBatchedUpdate())
			{
				storeValue(value);
				// Raised with the stored Value, inside the same batch as the property update.
				onValueChanged?.Invoke(Value);
			}
		}
		
		/// <summary>
		/// Stores the value without the isActive check and without raising onValueChanged.
		/// </summary>
		public virtual void setValue(T value)
		{
			onConsole?.Invoke(string.Format(" - {0} - {1} - setValue:{2}", Id, Prefix, value));
			storeValue(value);
		}

		protected virtual void storeValue(T value)
		{
			onConsole?.Invoke(string.Format(" - {0} - {1} - storeValue:{2} hasSave:{3}", Id, Prefix, value, hasSave));
			Value = value;
			setProperty<T>(prValue, Value);
			if (hasSave)
				storeSaved<T>(ioSave, Value);
		}

		public override void initializeUI()
		{
			onConsole?.Invoke(string.Format(" - {0} - {1} - initializeUI: {2}:{3}", Id, Prefix, Label, Value));

			// Pushes the current label and value to the properties.
			setProperty<string>(prLabel, Label);
			setProperty<T>(prValue, Value);
		}
		
		public virtual void initializeUI(string label)
		{
			onConsole?.Invoke(Id + " - " + Prefix + " - initializeUI label:" + label);
			Label = label;
			initializeUI();
		}

		public void setLabel(string label)
		{
			onConsole?.Invoke(Id + " - " + Prefix + " - setLabel " + label);
			Label = label;
			setProperty<string>(prLabel, Label);
		}

		#endregion Type Methods

	}

}

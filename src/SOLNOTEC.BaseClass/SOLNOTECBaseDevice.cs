using System;
using Crestron.SimplSharp; 

namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// A plain state holder. Every setter stores the value exactly as given, with no range, null or
	/// duplicate checks.
	/// </summary>
	public class SOLNOTECBaseDevice
	{
		/// <summary>
		/// Both callbacks stay null until assigned, so check for null before invoking.
		/// </summary>
		public Action<string> onConsole;
        public Action<string, Exception> onException;

		bool _isOn = false;
		bool _isInitialized = false;
        bool _hasPolling = false;
        /// <summary>
        /// Starts at 0, which is below the default pollingMin of 30. Nothing here clamps it into
        /// the pollingMin..pollingMax range.
        /// </summary>
        int _pollingSeconds = 0;

        /// <summary>
        /// Text fields start empty rather than null. They can become null only if a caller assigns
        /// null.
        /// </summary>
        string _id = string.Empty;
		string _name = string.Empty;
		string _address = string.Empty;
        string _url = string.Empty;
        string _manufacturer = string.Empty;
        string _model = string.Empty;
 
        string _serialNumber = string.Empty;
        /// <summary>
        /// A new device reads as available but off, uninitialized and without polling.
        /// </summary>
        bool _isAvailable = true;

        /// <summary>
        /// Default polling bounds in seconds: 30 to 300, which is half a minute to five minutes.
        /// </summary>
        int _pollingMin = 30;
        int _pollingMax = 300;

		/// <summary>
		/// gets or sets the id
		/// </summary>
		public string ID
		{
			get { return _id; }
			set { _id = value; }
		}

		/// <summary>
		/// gets or sets the name
		/// </summary>
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// gets or sets the address
		/// </summary>
		public string Address
		{
			get { return _address; }
			set { _address = value; }
		}

        /// <summary>
        /// gets or sets the url
        /// </summary>
        public string URL
        {
            get { return _url; }
            set { _url = value; }
        }

        /// <summary>
        /// gets or sets the manufacturer
        /// </summary>
        public string Manufacturer
        {
            get { return _manufacturer; }
            set { _manufacturer = value; }
        }

        /// <summary>
        /// gets or sets the model
        /// </summary>
        public string Model
        {
            get { return _model; }
            set { _model = value; }
        }

        /// <summary>
        /// gets or sets the serial number
        /// </summary>
        public string SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; }
        }

		/// <summary>
		/// gets or sets the on/off state
		/// </summary>
		public bool isOn
		{
			get { return _isOn; }
			set { _isOn = value; }
		}

		/// <summary>
		/// gets or sets whether the device is available
		/// </summary>
		public bool isAvailable
		{
			get { return _isAvailable; }
			set { _isAvailable = value; }
		}

        /// <summary>
        /// gets or sets whether the device has been initialized
        /// </summary>
        public bool isInitialized
        {
            get { return _isInitialized; }
            set { _isInitialized = value; }
        }

        /// <summary>
        /// gets or sets whether the device has polling
        /// </summary>
        public bool hasPolling
        {
            get { return _hasPolling; }
            set { _hasPolling = value; }
        }

        /// <summary>
        /// polling time readout into seconds
        /// </summary>
        public int pollingSeconds 
        {
            get { return _pollingSeconds; }
            set { _pollingSeconds = value; }
        }

        /// <summary>
        /// the shortest polling time allowed on this device in seconds
        /// </summary>
        public int pollingMin
        {
            get { return _pollingMin; }
            set { _pollingMin = value; }
        }

        /// <summary>
        /// the longest polling time allowed on this device in seconds
        /// </summary>
        public int pollingMax
        {
            get { return _pollingMax; }
            set { _pollingMax = value; }
        }

        /// <summary>
        /// this is called by the poller after we update
        /// the timestamp. join into it for any additional
        /// polling in devices
        /// </summary>
        public virtual void pollingUpdate() { }
	}
}

/*
 * Holds the details of one discovered device (instance, name, model, UUID, network address, port
 * and API version) as a plain settable record, and renders most of them as one bracketed line for
 * logging.
 */
using System;

namespace SOLNOTEC.Devices
{
    public class SOLNOTECRensaNoFound
    {
        /// <summary>
        /// Every string starts empty rather than null, so ToString produces readable text until a
        /// setter assigns something else.
        /// </summary>
        private string msgInstance = String.Empty;
        private string msgName = String.Empty;
        private string msgModel = String.Empty;
        private string msgUuid = String.Empty;
        private string msgAddress = String.Empty;
        /// <summary>
        /// Starts at the device class's default port, so a record whose port is never set still
        /// carries that port instead of 0.
        /// </summary>
        private int msgPort = SOLNOTECRensaNo.defaultPort;
        private int msgApiVersion = 0;

        public SOLNOTECRensaNoFound()
        {
        }

        public string Instance
        {
            get
            {
                return this.msgInstance;
            }
            set
            {
                this.msgInstance = value;
            }
        }

        public string Name
        {
            get
            {
                return this.msgName;
            }
            set
            {
                this.msgName = value;
            }
        }

        public string Model
        {
            get
            {
                return this.msgModel;
            }
            set
            {
                this.msgModel = value;
            }
        }

        public string Uuid
        {
            get
            {
                return this.msgUuid;
            }
            set
            {
                this.msgUuid = value;
            }
        }

        public string Address
        {
            get
            {
                return this.msgAddress;
            }
            set
            {
                this.msgAddress = value;
            }
        }

        public int Port
        {
            get
            {
                return this.msgPort;
            }
            set
            {
                this.msgPort = value;
            }
        }

        public int ApiVersion
        {
            get
            {
                return this.msgApiVersion;
            }
            set
            {
                this.msgApiVersion = value;
            }
        }

        public override string ToString()
        {
            // Instance is left out of the text; e.g. name "Hall", model "X1", address "h", port
            // 80, API 2 and UUID "u" give "[Hall (X1) - h:80, API v2, UUID: u]".
            return String.Format("[{0} ({1}) - {2}:{3}, API v{4}, UUID: {5}]", Name, Model, Address, Port, ApiVersion, Uuid);
        }      
    }
}

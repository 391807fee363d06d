/*
 * Holds public callback delegates a caller can assign for console text, exceptions, begin and end,
 * device add and update, invalid address or login, and errors; Dispose does nothing here.
 */
using System;
using Crestron.SimplSharp; 

namespace SOLNOTEC.BaseClass
{
	public class SOLNOTECBaseActions : IDisposable
	{
		public Action<string> onConsole;
        public Action<string, Exception> onException;

        public Action onBegin;
        public Action onEnd;

		public Action<SOLNOTECBaseDevice> onAdd;
		public Action<SOLNOTECBaseDevice> onUpdate;

        public Action onInvalidIP;
		public Action onInvalidLogin;
		public Action<string> onError;

		public virtual void Dispose() { }
	} 
}

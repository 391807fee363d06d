/*
 * Provides a boolean on/off widget whose secondary label shows OnText or OffText for the current
 * value. Two sequence actions, with ids Id_on and Id_off, set the value to true or false through
 * handleValue. createUI adds the navigation attributes only when Navigation is non-empty, and it
 * then passes NavigationParameters with them even if those are empty.
 */
using System;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIToggleSwitch : CPLLCSDKExtensionUIValue<bool>
    {
        #region UI private

        public string OnText
        {
            get { return _OnText; }
            set { _OnText = value; }
        }
        private string _OnText;

        public string OffText
        {
            get { return _OffText; }
            set { _OffText = value; }
        }
        private string _OffText;

        public string Navigation
        {
            get { return _Navigation; }
            set { _Navigation = value; }
        }
        private string _Navigation;
        public string NavigationParameters
        {
            get { return _NavigationParameters; }
            set { _NavigationParameters = value; }
        }
        private string _NavigationParameters;
        #endregion

        /// <summary>
        /// Sequence handling is switched off by default; OnText and OffText default to "On" and
        /// "Off".
        /// </summary>
        public CPLLCSDKExtensionUIToggleSwitch(ICPLLCOwner owner, string type, int id, string onText = "On", string offText = "Off")
            : base( owner, type, id, "toggle" )
        {
            OnText = onText;
            OffText = offText;

            hasSequence = false;
        }

        public string prSecondary
        {
            get { return pr( "Secondary" ); }
        }

		/// <summary>
		/// For Id 4 this gives "4_on"; acSequenceOff gives "4_off".
		/// </summary>
		public string acSequenceOn
		{
			get { return Id + "_on"; }
        }

		public string acSequenceOff
		{
			get { return Id + "_off"; }
        }

		public override void establishProperties()
        {
            onConsole?.Invoke( Id + "_" + Label + " create_properties" );
            base.establishProperties();

            addProperty<string>( prSecondary );
        }

		#region Action Sequence

		protected override void establishSequence()
		{
            onConsole?.Invoke( Id + "_" + Label + " establishSequence" );
    
			// The friendly names pair the label with the on or off text.
			addSequenceAction( acSequenceOn, friendlyName(Label, OnText), handleToggleOn );
			addSequenceAction( acSequenceOff, friendlyName(Label, OffText), handleToggleOff );
        }

		#endregion

		public override void establishActions()
        {
            onConsole?.Invoke( string.Format("{0}_{1} establishActions {2}", Id, Label, hasSequence ));

			// Clears any existing registration under the two sequence ids before the base class
			// registers its actions.
			removeAction( acSequenceOn );
			removeAction( acSequenceOff );

			base.establishActions();
        }

        protected override void storeValue(bool value)
        {
            onConsole?.Invoke( string.Format( "{0}_{1} storeValue {2}", Id, Label, value ) );

            base.storeValue( value );

            // Keeps the secondary label in step with every stored value; initializeUI sets it the
            // same way for the first display.
            setProperty( prSecondary, Value ? OnText : OffText );
        }

        public override string createUI(int indent = 15)
        {
            onConsole?.Invoke( string.Format( "{0}_{1} createUI indent {2}", Id, Label, indent ) );

            bool isNav = !string.IsNullOrEmpty(Navigation);

            return ( CPLLCSDKUIX.uiBeginOfLine( "iu-binary-widget", indent ) +
                     CPLLCSDKUIX.uiId( Id ) +
                     CPLLCSDKUIX.uiLabel( prLabel ) +
                     CPLLCSDKUIX.uiSecondaryLabel( prSecondary ) +
                     CPLLCSDKUIX.uiValue( prValue ) +
                     (isNav ? CPLLCSDKUIX.uiNavigation( Navigation ) : string.Empty) +
                     (isNav ? CPLLCSDKUIX.uiNavigationParameters( NavigationParameters ) : string.Empty) +
                     uiCommon() +
                     CPLLCSDKUIX.uiEndofLine( true ) );
        }

        public override void initializeUI()
        {
            onConsole?.Invoke( Id + "_" + Label + " initialize_UI" );

            base.initializeUI();

            setProperty( prSecondary, Value ? OnText : OffText );
        }

        #region Entity Bindings

        void handleToggleOn()
        {
            handleValue( true );
        }

        void handleToggleOff()
        {
			handleValue( false );
        }
        #endregion
    }
}

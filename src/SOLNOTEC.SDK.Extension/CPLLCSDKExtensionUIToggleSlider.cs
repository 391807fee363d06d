/*
 * Adds an on/off toggle and a secondary label to a generic value slider. State is true whenever
 * Value differs from default(T), and setting the toggle property drives the value to _max or _min
 * through handleValue. storeValue and initializeUI both publish the toggle state and a "value
 * (icon)" secondary string. createUI emits a slider-toggle widget bound to the label, secondary,
 * toggle and value properties.
 */
using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIToggleSlider<T> : CPLLCSDKExtensionUIValue<T>
    {
        #region UI private
        private string Icon
        {
            get { return _Icon; }
            set { _Icon = value; }
        }
        private string _Icon;
        #endregion

        public CPLLCSDKExtensionUIToggleSlider(ICPLLCOwner owner, string type, int id, string units = "")
            : base( owner, type, id, "slider" )
        {
            Units = units;

            SequenceName = type + "_To";
            hasSequence = false;

            // The icon is fixed at construction from the units and is shown only inside the
            // secondary text.
            Icon = Icons( units );
        }

        public bool State
        {
            // Compares against default(T): for an int slider, 0 gives false and 35 gives true; for
            // a reference type, null gives false.
            get { return !EqualityComparer<T>.Default.Equals( Value, default(T) ); }            
        }

        /// <summary>
        /// Matches "percent" without regard to case and treats null units as empty; any other units
        /// give an empty icon, so a value of 50 shows as "50 ()".
        /// </summary>
        private static string Icons(string units)
        {
            if ( ( units ?? string.Empty ).ToLower() == "percent" )
            {
                return "shadeSizeOpen";
            }

            return string.Empty;
        }

        public string prToggle
        {
            get { return pr( "Toggle" ); }
        }

        public string prSecondary
        {
            get { return pr( "Secondary" ); }
        }

        public override void establishProperties()
        {
            onConsole?.Invoke( Id + "_" + Label + " create_properties" );
            base.establishProperties();

            addProperty<bool>( prToggle );
            addProperty<string>( prSecondary );
        }

        public override void establishActions()
        {
            onConsole?.Invoke( Id + "_" + Label + " create_actions" );
            base.establishActions();

            addSetAction<bool>( prToggle, handleToggleState );
        }

        /// <summary>
        /// Re-publishes the toggle and secondary properties after every stored value, so they track
        /// slider moves as well as toggle presses.
        /// </summary>
        protected override void storeValue(T value)
        {
            onConsole?.Invoke( string.Format( "{0}_{1} storeValue {2}", Id, Label, value ) );

            base.storeValue( value );

            setProperty( prToggle, State );
            setProperty( prSecondary, $"{Value} ({Icon})" );
        }

        public override string createUI(int indent = 15)
        {
            onConsole?.Invoke( string.Format( "{0}_{1} createUI indent {2}", Id, Label, indent ) );

            return (
                   CPLLCSDKUIX.uiBeginOfLine( "iu-slider-toggle-widget", indent ) +
                   CPLLCSDKUIX.uiId( Id ) +
                   CPLLCSDKUIX.uiLabel( prLabel ) +
                   CPLLCSDKUIX.uiSecondaryLabel( prSecondary ) +
                   CPLLCSDKUIX.uiToggleValue( prToggle ) +
                   CPLLCSDKUIX.uiSliderValue( prValue ) +
                   uiCommon() +
                   CPLLCSDKUIX.uiEndofLine( true ) );
        }

        public override void initializeUI()
        {
            onConsole?.Invoke( Id + "_" + Label + " initialize_UI" );            

            base.initializeUI();

            setProperty( prToggle, State );
            setProperty( prSecondary, $"{Value} ({Icon})" );
        }

        #region Entity Bindings

        /// <summary>
        /// Setting the toggle property to true moves the slider to _max and false moves it to _min;
        /// intermediate values are only reachable through the slider.
        /// </summary>
        void handleToggleState(bool state)
        {
            handleValue( state ? _max : _min );
        }
        #endregion
    }


}

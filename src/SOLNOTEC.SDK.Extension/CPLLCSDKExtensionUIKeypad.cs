/*
 * Provides a numeric keypad element. A single UI args action delivers key numbers, and these build
 * up a text Value. Key 10 clears the Value, key 11 deletes its last character, and any other
 * number is appended. For each parsed key, onKeyPressed receives the raw key before Value changes,
 * and onValueChanged receives the new Value afterwards. The two function buttons are switched on
 * only when their labels are non-empty; the labels and flags are pushed to bound properties in
 * initializeUI.
 */
using System;
using System.Collections.Generic;

using SOLNOTEC.SDK.UI;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Newtonsoft.Json;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIKeypad : CPLLCSDKExtensionUIBase
    {
        public const int totalIDs = 1;
        /// <summary>
        /// Key 10 clears Value and key 11 removes its last character; neither is appended.
        /// </summary>
        public const long keyFunction1 = 10;
        public const long keyFunction2 = 11;

        /// <summary>
        /// Fires for every key that parses, including the function keys, before Value is changed.
        /// </summary>
        public Action<long> onKeyPressed;

        string value = string.Empty;
        string functionLabel1 = string.Empty;
        string functionLabel2 = string.Empty;
        /// <summary>
        /// The setter is protected, so outside code changes Value through setValue or clear, and
        /// neither of those calls onValueChanged.
        /// </summary>
        public string Value { get { return value; } protected set { this.value = value; } }
        public string FunctionLabel1 { get { return functionLabel1; } set { functionLabel1 = value; } }
        public string FunctionLabel2 { get { return functionLabel2; } set { functionLabel2 = value; } }

        public string prFunction1 { get { return pr(XUI.Function + "1"); } }
        public string prFunction2 { get { return pr(XUI.Function + "2"); } }

        public string prFunctionLabel1 { get { return pr(XUI.FunctionLabel + "1"); } }
        public string prFunctionLabel2 { get { return pr(XUI.FunctionLabel + "2"); } }

        /// <summary>
        /// The action name is the element's Id, and createUI binds the press action to the same
        /// name.
        /// </summary>
        public string caCommand { get { return Id; } }

        public Action<string> onValueChanged;

        public CPLLCSDKExtensionUIKeypad(ICPLLCOwner owner, string type, int id, string functionLabel1 = "", string functionLabel2 = "")
        {
            this.owner = owner;
            this.setType(type);
            this.instanceIndex = id;

            Prefix = XUI.prefix + "K";

            FunctionLabel1 = functionLabel1;
            FunctionLabel2 = functionLabel2;
        }

        public override void Dispose()
        {
            onConsole?.Invoke(Id + XUI.identifier + Name + XUI.identifier + "dispose");
        }

        public override void establishProperties()
        {
            onConsole?.Invoke(Id + XUI.identifier + Name + XUI.identifier + "establishProperties");

            base.establishProperties();

            addProperty<bool>(prFunction1);
            addProperty<bool>(prFunction2);

            addProperty<string>(prFunctionLabel1);
            addProperty<string>(prFunctionLabel2);
        }

        public override void establishActions()
        {
            onConsole?.Invoke(Id + XUI.identifier + Name + XUI.identifier + "establishActions");
            addUIArgsAction(caCommand, handleKey);
        }

        protected virtual void handleKey(List<string> args)
        {
            onConsole?.Invoke(string.Format("K1." + XUI.handleArgs, Id, Name, isActive));
            // Input is ignored while the element is inactive or when no arguments arrive; only
            // args[0] is read.
            if (!isActive || args.Count == 0)
            {
                return;
            }

            long key = 0;
            // A first argument that is not a number is dropped without any callback.
            if (!long.TryParse(args[0], out key))
            {
                return;
            }

            if (onKeyPressed != null)
            {
                onKeyPressed(key);
            }

            if (key == keyFunction1)
            {
                Value = string.Empty;
            }
            else if (key == keyFunction2)
            {
                // Backspace on an empty Value leaves it empty instead of calling Substring with
                // length -1.
                Value = string.IsNullOrEmpty(Value) ? string.Empty : Value.Substring(0, Value.Length - 1);
            }
            else
            {
                // Any other parsed number is appended as text. For example, Value "12" with key 7
                // becomes "127", and a key of 25 appends "25".
                Value += string.Format("{0}", key);
            }

            if (onValueChanged != null)
            {
                onValueChanged(Value);
            }
        }

        public void setValue(string value)
        {
            onConsole?.Invoke(Id + XUI.identifier + Name + XUI.identifier + "prompt input " + value);
            // Null becomes an empty string, so Value is never null after setValue.
            Value = value ?? string.Empty;
        }

        public void clear()
        {
            onConsole?.Invoke(Id + XUI.identifier + Name + XUI.identifier + "prompt input cleared");
            setValue(string.Empty);
        }

        public override string createUI(int indent = 15)
        {
            onConsole?.Invoke(string.Format("K3." + XUI.createUI, Id, Name, indent));

            return CPLLCSDKUIX.uiBeginOfLine(XUI.UIKeypad, indent)
                + CPLLCSDKUIX.uiId(Id)
                + CPLLCSDKUIX.uiButtonPressAction(caCommand)
                + CPLLCSDKUIX.uiBound(XUI.caButton1, prFunction1)
                + CPLLCSDKUIX.uiBound(XUI.caButton2, prFunction2)
                + CPLLCSDKUIX.uiBound(XUI.FunctionLabel + "1", prFunctionLabel1)
                + CPLLCSDKUIX.uiBound(XUI.FunctionLabel + "2", prFunctionLabel2)
                + uiCommon()
                + CPLLCSDKUIX.uiEndofLine();
        }

        public override void initializeUI()
        {
            onConsole?.Invoke(Id + XUI.identifier + Name + XUI.identifier + "initializeUI.fl1 " + FunctionLabel1 + "; fl2 " + FunctionLabel2);

            // Each function button's flag is true only when its label is non-empty; these flags
            // drive the caButton1 and caButton2 bindings made in createUI.
            setProperty(prFunction1, !string.IsNullOrEmpty(FunctionLabel1));
            setProperty(prFunction2, !string.IsNullOrEmpty(FunctionLabel2));

            setProperty(prFunctionLabel1, FunctionLabel1);
            setProperty(prFunctionLabel2, FunctionLabel2);
        }
    }
}

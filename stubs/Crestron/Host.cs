// Stand-in for Crestron's driver SDK (Crestron Home is the host program; it is not rebuilt).
// The host's side, used only by the example and the tests: apply the installer's values, run commands, read state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace Crestron.DeviceDrivers.SDK.Host
{
    public static class DriverHost
    {
        /// <summary> Typed entity values for the installer's text, by each item's value type. </summary>
        public static Dictionary<string, DriverEntityValue?> Values(DataDrivenConfigurationController controller, IDictionary<string, string> text)
        {
            Dictionary<string, DriverEntityValue?> values = new Dictionary<string, DriverEntityValue?>();
            foreach (KeyValuePair<string, string> entry in text)
            {
                ConfigurationItemDefinition item = controller.Definition?.Items?.FirstOrDefault(i => i.Id == entry.Key);
                values[entry.Key] = Typed(item?.ValueType, entry.Value);
            }
            return values;
        }

        static DriverEntityValue? Typed(string valueType, string text)
        {
            if (text == null)
                return null;
            if (valueType == "Boolean" && bool.TryParse(text, out bool flag))
                return new DriverEntityValue(flag);
            if (valueType == "Number" && long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long number))
                return new DriverEntityValue(number);
            if (valueType == "Number" && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double real))
                return new DriverEntityValue(real);
            return new DriverEntityValue(text);
        }

        /// <summary> Every item of a step with its default value, overridden by the given text. </summary>
        public static Dictionary<string, string> Defaults(DataDrivenConfigurationController controller, string stepId)
        {
            ConfigurationStepsDefinition definition = controller.Definition;
            ConfigurationStepDefinition step = definition?.Steps?.FirstOrDefault(s => s.StepId == stepId);
            IEnumerable<ConfigurationItemDefinition> items = step == null
                ? definition?.Items ?? new List<ConfigurationItemDefinition>()
                : definition.Items.Where(i => step.Items.Contains(i.Id));
            return items.GroupBy(i => i.Id).ToDictionary(g => g.Key, g => g.Last().DefaultValue);
        }

        /// <summary> Applies the installer's values to one step, as the host does when the installer saves. </summary>
        public static ConfigurationItemErrors Apply(DataDrivenConfigurationController controller,
            DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, string> text)
        {
            return controller.ApplyValues(action, stepId, Values(controller, text));
        }

        /// <summary> Applies every step (none when the device has no configuration) with its items' default values (the given text overrides them), finishing with SaveFinished. </summary>
        public static ConfigurationItemErrors ApplyDefaults(DataDrivenConfigurationController controller, IDictionary<string, string> overrides = null)
        {
            ConfigurationItemErrors errors = null;
            if (controller == null)
                return null;   // a device with nothing to configure
            List<ConfigurationStepDefinition> steps = controller.Definition?.Steps ?? new List<ConfigurationStepDefinition>();
            foreach (ConfigurationStepDefinition step in steps)
            {
                Dictionary<string, string> text = Defaults(controller, step.StepId);
                foreach (KeyValuePair<string, string> entry in overrides ?? new Dictionary<string, string>())
                    if (step.Items.Contains(entry.Key))
                        text[entry.Key] = entry.Value;
                bool last = step == steps.Last();
                errors = Apply(controller, last ? DataDrivenConfigurationController.ApplyConfigurationAction.SaveFinished
                    : DataDrivenConfigurationController.ApplyConfigurationAction.StepFinished, step.StepId, text) ?? errors;
            }
            return errors;
        }

        /// <summary> Runs a command on an entity by name and waits for its result. </summary>
        public static DriverEntityCommandResult Run(BaseDriverEntity entity, string command, IDictionary<string, DriverEntityValue> parameters = null,
            int timeoutMilliseconds = 5000)
        {
            CommandInstance instance = entity.GetCommand(command);
            if (instance == null)
                throw new KeyNotFoundException("no command " + command + " on " + entity.ControllerId);
            DriverEntityCommandResult result = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim(false))
            {
                instance.Execute(command, parameters ?? new Dictionary<string, DriverEntityValue>(), entity.TypeLookup, r =>
                {
                    result = r;
                    done.Set();
                });
                if (!done.Wait(timeoutMilliseconds))
                    throw new TimeoutException("command " + command + " did not complete");
            }
            return result;
        }

        /// <summary> A property's current value as text, or null when the entity has no such property. </summary>
        public static string Property(BaseDriverEntity entity, string id)
        {
            return entity.GetState().PropertyValues.TryGetValue(id, out DriverEntityValue value) ? value.ToString() : null;
        }

        /// <summary> Waits until a condition on the host's view holds. </summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMilliseconds = 10000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }
    }
}

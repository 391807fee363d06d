// Stand-in for Crestron's driver SDK (Crestron Home is the host program; it is not rebuilt).
// What the host hands the driver when it creates it, the entry point, logging and the serial transport.
using System;
using System.IO;
using System.Reflection;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.SimplSharp;

namespace Crestron.DeviceDrivers.EntityModel
{
    /// <summary> What the host passes when it creates a driver: where the driver keeps its data. </summary>
    public class DriverControllerCreationArgs
    {
        public DriverControllerCreationArgs(string driverDataDirectoryPath)
        {
            DriverDataDirectoryPath = driverDataDirectoryPath;
        }
        public string DriverDataDirectoryPath { get; }
    }

    public abstract class DriverController
    {
    }
}

namespace Crestron.DeviceDrivers.SDK
{
    public interface IComponentLogger
    {
        void Log(string message);
    }

    /// <summary> Writes a component's log lines to the console. </summary>
    public class ConsoleComponentLogger : IComponentLogger
    {
        public ConsoleComponentLogger(string component) { Component = component; }
        public string Component { get; }
        public void Log(string message) => CrestronConsole.PrintLine(Component + ": " + message);
    }

    public class DriverImplementationResources
    {
        public DriverImplementationResources(IComponentLogger logger, string deviceModel)
        {
            Logger = logger;
            DeviceModel = deviceModel;
        }
        public IComponentLogger Logger { get; }
        public string DeviceModel { get; }

        public static DriverImplementationResources FromCreationArgs(DriverControllerCreationArgs args, Type driverType) =>
            new DriverImplementationResources(new ConsoleComponentLogger(driverType.Name), driverType.Name);
    }

    /// <summary> What a configuration controller is built with: the device model, controller id and the step definition. </summary>
    public class DataDrivenConfigurationControllerArgs
    {
        public DataDrivenConfigurationControllerArgs(string deviceModel, string controllerId, ConfigurationStepsDefinition definition,
            object transportConfigurationItems, object conditionLookup, object transformationLookup, IComponentLogger logger)
        {
            DeviceModel = deviceModel;
            ControllerId = controllerId;
            Definition = definition;
            TransportConfigurationItems = transportConfigurationItems;
            ConditionLookup = conditionLookup;
            TransformationLookup = transformationLookup;
            Logger = logger;
        }
        public string DeviceModel { get; }
        public string ControllerId { get; }
        public ConfigurationStepsDefinition Definition { get; }
        public object TransportConfigurationItems { get; }
        public object ConditionLookup { get; }
        public object TransformationLookup { get; }
        public IComponentLogger Logger { get; }

        public static DataDrivenConfigurationControllerArgs FromResources(DriverControllerCreationArgs args, DriverImplementationResources resources,
            string controllerId) =>
            new DataDrivenConfigurationControllerArgs(resources.DeviceModel, controllerId,
                new ConfigurationStepsDefinition
                {
                    Items = new System.Collections.Generic.List<ConfigurationItemDefinition>(),
                    Steps = new System.Collections.Generic.List<ConfigurationStepDefinition>()
                }, null, null, null, resources.Logger);
    }

    /// <summary> A serial channel the host lends the driver; sends go to the implementation the host set. </summary>
    public class DriverEntityTransportTxChannel
    {
        Action<string> _transmit;

        public string ChannelId { get; private set; }
        public void SetTransportImplementation(Action<string> transmit) { _transmit = transmit; }
        public void UnsetTransportImplementation() { _transmit = null; }
        public void SetChannelId(string channelId) { ChannelId = channelId; }

        public void Send(string payload)
        {
            if (_transmit == null)
                throw new InvalidOperationException("no transport for channel " + ChannelId);
            _transmit(payload);
        }
    }

    public abstract class DriverAssemblyEntryPoint
    {
        public abstract DriverController CreateDriverControllerInstance(DriverControllerCreationArgs args);
    }
}

namespace Crestron.DeviceDrivers.SDK.EntityModel.Attributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Struct)]
    public class EntityDataTypeAttribute : Attribute
    {
        public string Id { get; set; }

        public static string IdOf(Type type) => type.GetCustomAttribute<EntityDataTypeAttribute>()?.Id ?? type.Name;
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class EntityPropertyAttribute : Attribute
    {
        public string Id { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method)]
    public class EntityValueAttribute : Attribute
    {
        public string Id { get; set; }
    }
}

namespace Crestron.DeviceDrivers.SDK.EntityModel.Events { /* named by the driver's usings; nothing in it is called */ internal static class NamespaceMarker { } }
namespace Crestron.DeviceDrivers.SDK.EntityModel.Factory { /* named by the driver's usings; nothing in it is called */ internal static class NamespaceMarker { } }
namespace Crestron.DeviceDrivers.SDK.EntityModel.Controller { /* named by the driver's usings; nothing in it is called */ internal static class NamespaceMarker { } }
namespace Crestron.DeviceDrivers.SDK.View { /* named by the driver's usings; nothing in it is called */ internal static class NamespaceMarker { } }
namespace Crestron.DeviceDrivers.SDK.Events.EventArguments { /* named by the driver's usings; nothing in it is called */ internal static class NamespaceMarker { } }
namespace Crestron.SimplSharp.CrestronIO { /* named by the driver's usings; nothing in it is called */ internal static class NamespaceMarker { } }
namespace Crestron.SimplSharp.CrestronSockets { /* named by the driver's usings; nothing in it is called */ internal static class NamespaceMarker { } }
namespace Crestron.SimplSharp.Reflection { /* named by the driver's usings; nothing in it is called */ internal static class NamespaceMarker { } }

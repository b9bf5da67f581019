// Stand-in for the Viper platform SDK: AlgoFoundation, the driver catalog's attributes and codes.
using System;

namespace AlgoFoundation
{
    public enum ErrorCodes
    {
        DeviceNotSet,
        EraseError,
        EraseVerifyError,
        HwContinuityError,
        HwPinNotFoundError,
        InvalidConfiguration,
        ProgramError,
        ProgramVerifyError,
        ReadDataInvalid,
        TypeNotSupported,
        UnknownEra
    }

    public enum ConfigurationAccess
    {
        ReadWrite,
        Developer,
        Hidden
    }

    public enum ConfigurationPresentation
    {
        DropDown,
        Separator
    }

    public enum DriverReleaseStatus
    {
        Supported
    }

    public enum DriverFamilyFlag
    {
        Alliance
    }

    [Serializable]
    public class DeviceManufacturer
    {
        public DeviceManufacturer(string name, string manufacturerIdentifier, uint id)
        {
            Name = name;
            ManufacturerIdentifier = manufacturerIdentifier;
            Id = id;
        }

        public string Name { get; }

        public string ManufacturerIdentifier { get; }

        public uint Id { get; }
    }

    public static class ManufacturerList
    {
        public static readonly DeviceManufacturer Cypress = new DeviceManufacturer("Cypress", "CYP", 0x01);
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigurableAttribute : Attribute
    {
        public ConfigurableAttribute(ConfigurationAccess access)
        {
        }

        public ConfigurableAttribute(string displayName, ConfigurationAccess access, string description)
        {
        }

        public ConfigurableAttribute(string displayName, ConfigurationAccess access, string description, ConfigurationPresentation presentation)
        {
        }

        public string Group { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultDeviceAttribute : Attribute
    {
        public DefaultDeviceAttribute(string deviceName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultManufacturerAttribute : Attribute
    {
        public DefaultManufacturerAttribute(string name, string manufacturerIdentifier, uint id)
        {
        }
    }
}

/*
 * Checks that the device-handling data contracts survive a DataContractSerializer round trip and
 * that AuxDeviceDto.Clone copies its values. Contracts supplies the samples, and the theory writes
 * each one to a memory stream and reads it back. AssertSameValues then walks both objects
 * together, recursing into nested contracts and sequences and comparing everything else with
 * Equals. Every public property is compared, not just those marked DataMember, so a property the
 * contract does not carry fails the test unless it is rebuilt when the object is read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using RemoteApi.Common;
using RemoteApi.DeviceHandling.AssignIp;
using RemoteApi.DeviceHandling.DeviceCredentials;
using RemoteApi.DeviceHandling.DeviceDiscovery;
using RemoteApi.DeviceHandling.Devices;
using RemoteApi.DeviceHandling.Devices.Obsolete;
using RemoteApi.Video.Cameras;
using Xunit;

namespace Tests
{
    public class DeviceHandlingContractTests
    {
        // The runtime types behind the members declared as IReadOnlyList<T>, which a caller registers.
        private static readonly Type[] KnownTypes = { typeof(List<string>), typeof(List<VideoViewDto>) };

        /// <summary>
        /// A single Guid for the test run serves as the server id in many samples, so those samples
        /// agree with each other within a run.
        /// </summary>
        private static readonly Guid ServerId = Guid.NewGuid();

        /// <summary>
        /// Each sample is wrapped in a one-element array, which makes it a separate theory case.
        /// manageable and configurable appear both on their own and nested inside other contracts,
        /// so they are checked at both levels.
        /// </summary>
        public static IEnumerable<object[]> Contracts()
        {
            var contact = new ContactInfoDto();
            var entity = new EntityDto(4, 9);
            var aux = new EntityDto(5, 2);
            // Most numbers and strings differ from field to field, so two members swapped on the
            // way back would not compare equal.
            var manageable = new ManageableDeviceDto(7, 3, "Model-1", ProductType.Camera, "127.0.0.1", "cam1", "fe80::1", "cam1.local", 8080,
                "020000123456", new List<string> { "Entrance", "Yard" }, new List<string> { "outdoor" }, "9.80.1", true, "Cam One",
                NetworkStatus.Ok, MaintenanceStatus.Inactive, "Server A", "root", ApiModeDto.Vapix);
            var configurable = new ConfigurableDeviceDto(ServerId, 11, 12, "127.0.0.2", 8081, "eth1", "Model-2", ApiModeDto.Vapix, "020000654321",
                "operator", "pass", true, true, NetworkStatus.Ok, MaintenanceStatus.Inactive, Guid.NewGuid());
            var discovered = new DiscoveredCameraDto("127.0.0.3", 8082, "cam3", ApiModeDto.Vapix, "020000AAAAAA", "disc-3", "Model-3", true, 64,
                true, true, ErrorStatusDto.Error, "eth2");
            // Name is set after construction and one constructor argument is null, so the round
            // trip also covers a settable property and a null member.
            var discoveredAux = new DiscoveredAuxiliaryDeviceDto("127.0.0.4", 8083, "aux4", ApiModeDto.Vapix, "020000BBBBBB", "disc-4", "Model-4",
                null, 32, false, true, ErrorStatusDto.Ok, "eth3") { Name = "Door station" };

            var contracts = new object[]
            {
                new AddDeviceRequestDto(ServerId, contact, ApiModeDto.Vapix, "020000000001", RequiredSecurityMode.Https),
                new AddDeviceResultDto(DeviceOperationResult.Failure, entity, contact, ApiModeDto.Vapix, "020000000002", "Model-5", true),
                new EditDeviceRequestDto(ServerId, entity, contact),
                new EditDeviceResultDto(DeviceOperationResult.Failure, entity, contact, ApiModeDto.Vapix, "020000000003", "Model-6"),
                new EditAuxDeviceRequestDto(ServerId, entity, aux, contact, "Speaker"),
                new EditAuxDeviceResultDto(DeviceOperationResult.Failure, entity, aux, contact, ApiModeDto.Vapix, "020000000004", "Model-7", "Horn"),
                new RemoveDeviceResultDto(DeviceOperationResult.Failure, entity, contact),
                new AudioDeviceResultDto(DeviceOperationResult.Failure, new AudioDeviceDto(ServerId, 21, "Mic", true, false)),
                new AudioDeviceDto(22, "Speaker", false, true),
                new AuxDeviceDto("127.0.0.5", 8084, "Model-8", ApiModeDto.Vapix, "020000000005", "Reader", NetworkStatus.Ok, MaintenanceStatus.Inactive,
                    true, "user", "secret", 31, "eth4", 32, 33, Guid.NewGuid()),
                manageable,
                new MinimalDeviceDto(41, "Lobby"),
                new MinimalDeviceDto("Hall"),
                configurable,
                new DeviceOperationResultDto(ServerId, configurable, true, DeviceOperationResult.Failure),
                new DeviceDto(51, 52, "Model-9", ProductType.Camera, "127.0.0.6", "cam6", 8085, "viewer", "pw",
                    new List<VideoViewDto> { new VideoViewDto(), new VideoViewDto() }, 2, 4, "020000000006", "10.2.0", "fe80::6",
                    new NetworkSettingsDto(), NetworkStatus.Ok, MaintenanceStatus.Inactive),
                new VerifyDeviceRequestDto(ServerId, new ConnectionInfoDto(), "disc-3"),
                new CredentialDto("admin", "secret"),
                new DiscoveredCameraResultDto(discovered, DiscoveryResultTypeDto.Lost, DiscoveryTypeDto.WsDiscovery),
                discoveredAux,
                new DevicesRemovedEventArgs(new List<IdDto> { new IdDto(61), new IdDto(62) }),
                new DevicesChangedEventArgs(new[] { manageable }, DatabaseModification.Removed),
                new FirmwareListChangedEventArgs(new[] { new IdDto(71) }),
            };
            return contracts.Select(contract => new[] { contract });
        }

        [Theory]
        [MemberData(nameof(Contracts))]
        public void ContractReadBackHoldsTheValuesItWasBuiltWith(object sent)
        {
            // The serializer is built for the sample's runtime type. KnownTypes lets it write and
            // read the List types that sit behind IReadOnlyList members.
            var serializer = new DataContractSerializer(sent.GetType(), KnownTypes);
            var stream = new MemoryStream();
            serializer.WriteObject(stream, sent);
            // Rewinds the stream, because writing left the position at the end.
            stream.Position = 0;

            var received = serializer.ReadObject(stream);

            // The path starts at the type name and grows by .Property and [index] as the
            // comparison descends, so a failure names the exact member.
            AssertSameValues(sent, received, sent.GetType().Name);
        }

        [Fact]
        public void AuxDeviceCloneCopiesEveryValue()
        {
            var device = new AuxDeviceDto("127.0.0.7", 8086, "Model-10", ApiModeDto.Vapix, "020000000007", "Gate", NetworkStatus.Ok,
                MaintenanceStatus.Inactive, true, "user", "secret", 81, "eth5", 82, 83, Guid.NewGuid());

            // Clone must return a new object whose values, nested ones included, all equal the
            // original's.
            var clone = device.Clone();

            Assert.NotSame(device, clone);
            AssertSameValues(device, clone, "AuxDeviceDto");
        }

        // Compares every public property, also those without DataMember, down through contracts and sequences.
        private static void AssertSameValues(object expected, object actual, string path)
        {
            // A type marked DataContract is compared member by member, and actual must have
            // exactly the same runtime type, not merely a compatible one.
            if (expected != null && expected.GetType().GetCustomAttribute<DataContractAttribute>() != null)
            {
                Assert.True(actual != null && actual.GetType() == expected.GetType(), path + " arrived as " + actual);
                foreach (var property in expected.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    AssertSameValues(property.GetValue(expected), property.GetValue(actual), path + "." + property.Name);
            }
            else if (expected is IEnumerable && !(expected is string))
            {
                // A string is also IEnumerable but goes to the Equals branch. For other sequences
                // both sides are listed, the counts must match, and items are compared in order,
                // so two lists holding the same items in a different order fail.
                var expectedItems = ((IEnumerable)expected).Cast<object>().ToList();
                var actualItems = (actual as IEnumerable)?.Cast<object>().ToList();
                Assert.True(actualItems != null && actualItems.Count == expectedItems.Count, path + " arrived with other items");
                for (var i = 0; i < expectedItems.Count; i++)
                    AssertSameValues(expectedItems[i], actualItems[i], path + "[" + i + "]");
            }
            else
            {
                // Leaves are compared with the static Equals, so two nulls pass. A leaf type that
                // keeps reference equality fails after a round trip, because the value read back
                // is a new instance.
                Assert.True(Equals(expected, actual), path + ": expected " + expected + ", got " + (actual ?? "null"));
            }
        }
    }
}

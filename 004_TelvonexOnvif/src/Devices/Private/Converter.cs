/*
 * Translates relay output settings between the domain types and the Api types, in both directions.
 * Outbound, ToApiRelayOutputSettings builds an Api settings object through the private mode and
 * idle-state mappers, and ToApiLogicalState maps active or inactive. Inbound,
 * ToRelayOutputSettingsList turns each relay output of a GetRelayOutputs response into domain
 * settings, taking the output token as its id. Each mapper throws the exception built by
 * Asserter.FailException for a value it has no case for, so a conversion either fully succeeds or
 * fails.
 */
using Telvonex.Core.Contracts;
using Telvonex.Onvif.Api.DeviceServices;
using System.Collections.Generic;
using System.Linq;

namespace Telvonex.Onvif.Devices.Private
{
    internal class Converter
    {
        public static Api.RelayOutputSettings ToApiRelayOutputSettings(RelayOutputSettings settings)
        {
            // DelayTime is copied unchanged; idle state and mode go through mappers that throw
            // before this object is returned if either value is unsupported.
            return new Api.RelayOutputSettings
                   {
                       DelayTime = settings.DelayTime,
                       IdleState = ToApiIdleState(settings.RelayIdleState),
                       Mode = ToApiMode(settings.RelayMode),
                   };
        }

        public static Api.RelayLogicalState ToApiLogicalState(RelayLogicalState state)
        {
            switch (state)
            {
                case RelayLogicalState.Active:
                    return Api.RelayLogicalState.active;
                case RelayLogicalState.Inactive:
                    return Api.RelayLogicalState.inactive;
            }
            // Reached for any value other than Active or Inactive, for example an integer cast to
            // the enum that names no member.
            throw Asserter.FailException("Unsupported relay logical state: {0}", state);
        }

        public static IReadOnlyList<RelayOutputSettings> ToRelayOutputSettingsList(GetRelayOutputsResponse result)
        {
            // Select keeps the order of RelayOutputs, and ToList runs every conversion now, so an
            // unsupported value throws here rather than later; an empty array yields an empty
            // list.
            return result.RelayOutputs.Select(ToRelayOutputSettings).ToList();
        }

        private static Api.RelayMode ToApiMode(RelayMode mode)
        {
            switch (mode)
            {
                case RelayMode.Monostable:
                    return Api.RelayMode.Monostable;

                case RelayMode.Bistable:
                    return Api.RelayMode.Bistable;

                default:
                    throw Asserter.FailException("Unsupported relay mode: {0}", mode);
            }
        }

        private static Api.RelayIdleState ToApiIdleState(RelayIdleState state)
        {
            switch (state)
            {
                case RelayIdleState.Open:
                    return Api.RelayIdleState.open;
                case RelayIdleState.Closed:
                    return Api.RelayIdleState.closed;
            }
            throw Asserter.FailException("Unsupported relay idle state: {0}", state);
        }

        private static RelayOutputSettings ToRelayOutputSettings(Api.RelayOutput output)
        {
            // Properties carries the mode, delay and idle state, while the identifier comes from
            // the output's token through an explicit cast to RelayOutputId.
            var settings = output.Properties;
            return new RelayOutputSettings(ToRelayMode(settings.Mode),
                                           settings.DelayTime,
                                           ToIdleState(settings.IdleState),
                                           (RelayOutputId)output.token);
        }

        private static RelayIdleState ToIdleState(Api.RelayIdleState state)
        {
            switch (state)
            {
                case Api.RelayIdleState.closed:
                    return RelayIdleState.Closed;

                case Api.RelayIdleState.open:
                    return RelayIdleState.Open;

                default:
                    throw Asserter.FailException("Unsupported relay idle state: {0}", state);
            }
        }

        private static RelayMode ToRelayMode(Api.RelayMode mode)
        {
            switch (mode)
            {
                case Api.RelayMode.Monostable:
                    return RelayMode.Monostable;

                case Api.RelayMode.Bistable:
                    return RelayMode.Bistable;

                default:
                    throw Asserter.FailException("Unsupported relay idle state: {0}", mode);
            }
        }
    }
}

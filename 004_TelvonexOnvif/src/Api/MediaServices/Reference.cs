// svcutil-style proxy of the ONVIF media service (http://www.onvif.org/ver10/media/wsdl),
// holding only the operations the library calls.
namespace Telvonex.Onvif.Api.MediaServices
{
    using System.ServiceModel;
    using System.Xml.Serialization;

    /// <summary>
    /// Every operation sends its Action as the SOAP action and accepts a reply of any action.
    /// XmlSerializer writes the requests and reads the replies and SOAP faults. A client endpoint
    /// binds to this interface by its ConfigurationName.
    /// </summary>
    [ServiceContract(Namespace = "http://www.onvif.org/ver10/media/wsdl", ConfigurationName = "Telvonex.Onvif.Api.MediaServices.Media")]
    public interface Media
    {
        /// <summary>
        /// The result is read from the Capabilities element of the reply into the media service's
        /// own capabilities type.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetServiceCapabilities", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        [return: MessageParameter(Name = "Capabilities")]
        Capabilities4 GetServiceCapabilities();

        /// <summary>
        /// The request class has no fields, so the body is an empty GetVideoSources element. The
        /// sources come back as repeated VideoSources elements.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetVideoSources", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        GetVideoSourcesResponse GetVideoSources(GetVideoSourcesRequest request);

        /// <summary>
        /// Same shape as GetVideoSources, for audio inputs.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetAudioSources", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        GetAudioSourcesResponse GetAudioSources(GetAudioSourcesRequest request);

        /// <summary>
        /// Same shape again, for audio outputs.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetAudioOutputs", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        GetAudioOutputsResponse GetAudioOutputs(GetAudioOutputsRequest request);

        /// <summary>
        /// Name and Token are written as elements in that order. The created profile is read from
        /// the Profile element.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/CreateProfile", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        [return: MessageParameter(Name = "Profile")]
        Profile CreateProfile(string Name, string Token);

        /// <summary>
        /// Fetches one profile by its token. GetProfiles below returns all of them in one reply.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetProfile", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        [return: MessageParameter(Name = "Profile")]
        Profile GetProfile(string ProfileToken);

        /// <summary>
        /// Each profile arrives as a sibling Profiles element. Their tokens feed the Add, Remove
        /// and Compatible calls.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetProfiles", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        GetProfilesResponse GetProfiles(GetProfilesRequest request);

        /// <summary>
        /// The profile token goes first and the configuration token second. Both are strings, so
        /// swapped arguments still compile and send each token under the other's element name.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/AddVideoEncoderConfiguration", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        void AddVideoEncoderConfiguration(string ProfileToken, string ConfigurationToken);

        /// <summary>
        /// Same argument order as AddVideoEncoderConfiguration: the profile token, then the
        /// configuration token.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/AddVideoSourceConfiguration", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        void AddVideoSourceConfiguration(string ProfileToken, string ConfigurationToken);

        /// <summary>
        /// Same two-token request. A device fault, for example for an unknown token, reaches the
        /// caller as an exception.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/AddAudioEncoderConfiguration", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        void AddAudioEncoderConfiguration(string ProfileToken, string ConfigurationToken);

        /// <summary>
        /// Same two-token request, for an audio source configuration.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/AddAudioSourceConfiguration", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        void AddAudioSourceConfiguration(string ProfileToken, string ConfigurationToken);

        /// <summary>
        /// Same two-token request, for a PTZ configuration.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/AddPTZConfiguration", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        void AddPTZConfiguration(string ProfileToken, string ConfigurationToken);

        /// <summary>
        /// Only the profile token is sent, with no configuration token element.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/RemoveAudioEncoderConfiguration", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        void RemoveAudioEncoderConfiguration(string ProfileToken);

        /// <summary>
        /// Like RemoveAudioEncoderConfiguration: the request carries only the profile token.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/RemoveAudioSourceConfiguration", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        void RemoveAudioSourceConfiguration(string ProfileToken);

        /// <summary>
        /// Removes the profile named by the token. The call waits for the device's empty reply.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/DeleteProfile", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        void DeleteProfile(string ProfileToken);

        /// <summary>
        /// Lists every video source configuration on the device, regardless of profile.
        /// GetCompatibleVideoSourceConfigurations narrows this to one profile.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetVideoSourceConfigurations", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        GetVideoSourceConfigurationsResponse GetVideoSourceConfigurations(GetVideoSourceConfigurationsRequest request);

        /// <summary>
        /// Lists every video encoder configuration on the device. Its items have the type that
        /// GetVideoEncoderConfiguration and SetVideoEncoderConfiguration take.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetVideoEncoderConfigurations", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        GetVideoEncoderConfigurationsResponse GetVideoEncoderConfigurations(GetVideoEncoderConfigurationsRequest request);

        /// <summary>
        /// Device-wide list of audio source configurations.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetAudioSourceConfigurations", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        GetAudioSourceConfigurationsResponse GetAudioSourceConfigurations(GetAudioSourceConfigurationsRequest request);

        /// <summary>
        /// Device-wide list of audio encoder configurations.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetAudioEncoderConfigurations", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        GetAudioEncoderConfigurationsResponse GetAudioEncoderConfigurations(GetAudioEncoderConfigurationsRequest request);

        /// <summary>
        /// The profile token goes inside the request class. The reply lists only the configurations
        /// the device reports as compatible with that profile.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetCompatibleVideoEncoderConfigurations", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        GetCompatibleVideoEncoderConfigurationsResponse GetCompatibleVideoEncoderConfigurations(GetCompatibleVideoEncoderConfigurationsRequest request);

        /// <summary>
        /// Same pattern for video source configurations.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetCompatibleVideoSourceConfigurations", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        GetCompatibleVideoSourceConfigurationsResponse GetCompatibleVideoSourceConfigurations(GetCompatibleVideoSourceConfigurationsRequest request);

        /// <summary>
        /// Same pattern for audio encoder configurations.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetCompatibleAudioEncoderConfigurations", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        GetCompatibleAudioEncoderConfigurationsResponse GetCompatibleAudioEncoderConfigurations(GetCompatibleAudioEncoderConfigurationsRequest request);

        /// <summary>
        /// Same pattern for audio source configurations.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetCompatibleAudioSourceConfigurations", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        GetCompatibleAudioSourceConfigurationsResponse GetCompatibleAudioSourceConfigurations(GetCompatibleAudioSourceConfigurationsRequest request);

        /// <summary>
        /// Reads one encoder configuration by token from the Configuration element of the reply.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetVideoEncoderConfiguration", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        [return: MessageParameter(Name = "Configuration")]
        VideoEncoderConfiguration GetVideoEncoderConfiguration(string ConfigurationToken);

        /// <summary>
        /// ConfigurationToken is written before ProfileToken, following parameter order. The result
        /// is read from the Options element.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetVideoEncoderConfigurationOptions", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        [return: MessageParameter(Name = "Options")]
        VideoEncoderConfigurationOptions GetVideoEncoderConfigurationOptions(string ConfigurationToken, string ProfileToken);

        /// <summary>
        /// Configuration is written first, then ForcePersistence as an xs:boolean. Being a bool, it
        /// is always sent.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/SetVideoEncoderConfiguration", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        void SetVideoEncoderConfiguration(VideoEncoderConfiguration Configuration, bool ForcePersistence);

        /// <summary>
        /// StreamSetup is written before ProfileToken. The URI comes back in the MediaUri element.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/media/wsdl/GetStreamUri", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        [return: MessageParameter(Name = "MediaUri")]
        MediaUri GetStreamUri(StreamSetup StreamSetup, string ProfileToken);
    }

    [MessageContract(WrapperName = "GetVideoSources", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetVideoSourcesRequest
    {
    }

    [MessageContract(WrapperName = "GetVideoSourcesResponse", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetVideoSourcesResponse
    {
        /// <summary>
        /// One VideoSources element per source, directly inside the wrapper.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/media/wsdl", Order = 0)]
        [XmlElement("VideoSources")]
        public VideoSource[] VideoSources;
    }

    [MessageContract(WrapperName = "GetAudioSources", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetAudioSourcesRequest
    {
    }

    [MessageContract(WrapperName = "GetAudioSourcesResponse", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetAudioSourcesResponse
    {
        /// <summary>
        /// One AudioSources element per source.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/media/wsdl", Order = 0)]
        [XmlElement("AudioSources")]
        public AudioSource[] AudioSources;
    }

    [MessageContract(WrapperName = "GetAudioOutputs", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetAudioOutputsRequest
    {
    }

    [MessageContract(WrapperName = "GetAudioOutputsResponse", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetAudioOutputsResponse
    {
        /// <summary>
        /// One AudioOutputs element per output.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/media/wsdl", Order = 0)]
        [XmlElement("AudioOutputs")]
        public AudioOutput[] AudioOutputs;
    }

    [MessageContract(WrapperName = "GetProfiles", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetProfilesRequest
    {
    }

    [MessageContract(WrapperName = "GetProfilesResponse", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetProfilesResponse
    {
        /// <summary>
        /// One Profiles element per profile, read in the order the device sends them.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/media/wsdl", Order = 0)]
        [XmlElement("Profiles")]
        public Profile[] Profiles;
    }

    [MessageContract(WrapperName = "GetVideoSourceConfigurations", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetVideoSourceConfigurationsRequest
    {
    }

    [MessageContract(WrapperName = "GetVideoSourceConfigurationsResponse", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetVideoSourceConfigurationsResponse
    {
        /// <summary>
        /// Several replies use the element name Configurations. The wrapper name and the field's
        /// type decide what each item is read as.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/media/wsdl", Order = 0)]
        [XmlElement("Configurations")]
        public VideoSourceConfiguration[] Configurations;
    }

    [MessageContract(WrapperName = "GetVideoEncoderConfigurations", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetVideoEncoderConfigurationsRequest
    {
    }

    [MessageContract(WrapperName = "GetVideoEncoderConfigurationsResponse", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetVideoEncoderConfigurationsResponse
    {
        /// <summary>
        /// Here the Configurations elements are read as video encoder configurations.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/media/wsdl", Order = 0)]
        [XmlElement("Configurations")]
        public VideoEncoderConfiguration[] Configurations;
    }

    [MessageContract(WrapperName = "GetAudioSourceConfigurations", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetAudioSourceConfigurationsRequest
    {
    }

    [MessageContract(WrapperName = "GetAudioSourceConfigurationsResponse", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetAudioSourceConfigurationsResponse
    {
        /// <summary>
        /// Here the Configurations elements are read as audio source configurations.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/media/wsdl", Order = 0)]
        [XmlElement("Configurations")]
        public AudioSourceConfiguration[] Configurations;
    }

    [MessageContract(WrapperName = "GetAudioEncoderConfigurations", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetAudioEncoderConfigurationsRequest
    {
    }

    [MessageContract(WrapperName = "GetAudioEncoderConfigurationsResponse", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetAudioEncoderConfigurationsResponse
    {
        /// <summary>
        /// Here the Configurations elements are read as audio encoder configurations.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/media/wsdl", Order = 0)]
        [XmlElement("Configurations")]
        public AudioEncoderConfiguration[] Configurations;
    }

    [MessageContract(WrapperName = "GetCompatibleVideoSourceConfigurations", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetCompatibleVideoSourceConfigurationsRequest
    {
        /// <summary>
        /// The request's only body element, named ProfileToken in the media namespace.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/media/wsdl", Order = 0)]
        public string ProfileToken;

        public GetCompatibleVideoSourceConfigurationsRequest()
        {
        }

        /// <summary>
        /// Sets the token in one step. The parameterless constructor leaves it null.
        /// </summary>
        public GetCompatibleVideoSourceConfigurationsRequest(string ProfileToken)
        {
            this.ProfileToken = ProfileToken;
        }
    }

    [MessageContract(WrapperName = "GetCompatibleVideoSourceConfigurationsResponse", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetCompatibleVideoSourceConfigurationsResponse
    {
        /// <summary>
        /// Compatible video source configurations, one Configurations element each.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/media/wsdl", Order = 0)]
        [XmlElement("Configurations")]
        public VideoSourceConfiguration[] Configurations;
    }

    [MessageContract(WrapperName = "GetCompatibleVideoEncoderConfigurations", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetCompatibleVideoEncoderConfigurationsRequest
    {
        /// <summary>
        /// Names the profile the compatible encoders are checked against.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/media/wsdl", Order = 0)]
        public string ProfileToken;

        public GetCompatibleVideoEncoderConfigurationsRequest()
        {
        }

        public GetCompatibleVideoEncoderConfigurationsRequest(string ProfileToken)
        {
            this.ProfileToken = ProfileToken;
        }
    }

    [MessageContract(WrapperName = "GetCompatibleVideoEncoderConfigurationsResponse", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetCompatibleVideoEncoderConfigurationsResponse
    {
        /// <summary>
        /// Video encoder configurations compatible with the profile.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/media/wsdl", Order = 0)]
        [XmlElement("Configurations")]
        public VideoEncoderConfiguration[] Configurations;
    }

    [MessageContract(WrapperName = "GetCompatibleAudioSourceConfigurations", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetCompatibleAudioSourceConfigurationsRequest
    {
        /// <summary>
        /// Names the profile for the compatible audio source query.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/media/wsdl", Order = 0)]
        public string ProfileToken;

        public GetCompatibleAudioSourceConfigurationsRequest()
        {
        }

        public GetCompatibleAudioSourceConfigurationsRequest(string ProfileToken)
        {
            this.ProfileToken = ProfileToken;
        }
    }

    [MessageContract(WrapperName = "GetCompatibleAudioSourceConfigurationsResponse", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetCompatibleAudioSourceConfigurationsResponse
    {
        /// <summary>
        /// Audio source configurations compatible with the profile.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/media/wsdl", Order = 0)]
        [XmlElement("Configurations")]
        public AudioSourceConfiguration[] Configurations;
    }

    [MessageContract(WrapperName = "GetCompatibleAudioEncoderConfigurations", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetCompatibleAudioEncoderConfigurationsRequest
    {
        /// <summary>
        /// Names the profile for the compatible audio encoder query.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/media/wsdl", Order = 0)]
        public string ProfileToken;

        public GetCompatibleAudioEncoderConfigurationsRequest()
        {
        }

        public GetCompatibleAudioEncoderConfigurationsRequest(string ProfileToken)
        {
            this.ProfileToken = ProfileToken;
        }
    }

    [MessageContract(WrapperName = "GetCompatibleAudioEncoderConfigurationsResponse", WrapperNamespace = "http://www.onvif.org/ver10/media/wsdl", IsWrapped = true)]
    public partial class GetCompatibleAudioEncoderConfigurationsResponse
    {
        /// <summary>
        /// Audio encoder configurations compatible with the profile, in the same flat layout.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/media/wsdl", Order = 0)]
        [XmlElement("Configurations")]
        public AudioEncoderConfiguration[] Configurations;
    }
}

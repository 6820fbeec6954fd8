/*
 * Shared vocabulary for the program: enums for call, login, network, language and drawing states,
 * small interfaces for window geometry, DPI change and an SDK wrapper, and three structs shaped
 * for native interop. The structs carry MarshalAs attributes, so their strings are laid out as
 * fixed-size inline character buffers. That ties the structs' field order and sizes to the native
 * layout they are exchanged with. Enums without explicit values number their members from zero in
 * declaration order, so reordering any of them changes the numbers stored or passed elsewhere.
 */
using System.Runtime.InteropServices;
public enum HttpVerb {
	GET,
	POST,
	PUT,
	DELETE
}
namespace EasyVideoWin.CustomControls {
	/// <summary>
	/// Lets a message box read its owner's geometry as doubles (width, height, left and top, plus a
	/// size ratio) without depending on a concrete window type.
	/// </summary>
	public interface IMessageBoxOwner {
		double getWidth();

		double getHeight();

		double getLeft();

		double getTop();

		double getSizeRatio();
	}
}
namespace EasyVideoWin.Helpers {
	public enum LanguageType {
		EN_US,
		ZH_CN
	}
	public enum NetworkMode {
		Manual,
		Dhcp
	}
}
namespace EasyVideoWin.Model {
	public enum CallDirectionStatus {
		DialOut,
		DialIn,
		MissedCall
	}
	/// <summary>
	/// Same members as CallDirectionStatus in a different order: DialIn is 0 here but 1 there, so
	/// converting one enum to the other by numeric cast swaps the direction.
	/// </summary>
	public enum CallDirectionType {
		DialIn,
		DialOut
	}
	public enum CallStatus {
		Idle,
		Dialing,
		Ringing,
		Retrying,
		Connected,
		Streaming,
		Disconnecting,
		Ended,
		IncomingCall
	}
	public enum LoginStatus {
		NotLogin,
		LoggedIn,
		LoggingIn,
		LoginFailed,
		LoginSkipped
	}
	public enum ContentStreamStatus {
		Idle,
		prepareReceiving,
		ReceivingStarted,
		SendingStarted
	}
}
namespace EasyVideoWin.ViewModel {
	internal interface IHandleDpiChange {
		void OnDpiChanged();
	}
}
namespace EasyVideoWin.SdkWrapper {
	public enum DeviceType {
		cam,
		speaker,
		mic
	}
	public enum LinphoneGlobalState {
		LinphoneGlobalOff,
		LinphoneGlobalStartup,
		LinphoneGlobalOn,
		LinphoneGlobalShutdown,
		LinphoneGlobalConfiguring
	}
	public enum LinphoneReason {
		LinphoneReasonNone,
		LinphoneReasonNoResponse,
		LinphoneReasonForbidden,
		LinphoneReasonDeclined,
		LinphoneReasonNotFound,
		LinphoneReasonNotAnswered,
		LinphoneReasonBusy,
		LinphoneReasonUnsupportedContent,
		LinphoneReasonIOError,
		LinphoneReasonDoNotDisturb,
		LinphoneReasonUnauthorized,
		LinphoneReasonNotAcceptable,
		LinphoneReasonNoMatch,
		LinphoneReasonMovedPermanently,
		LinphoneReasonGone,
		LinphoneReasonTemporarilyUnavailable,
		LinphoneReasonAddressIncomplete,
		LinphoneReasonNotImplemented,
		LinphoneReasonBadGateway,
		LinphoneReasonServerTimeout,
		LinphoneReasonUnknown
	}
	public enum LinphoneRegistrationState {
		LinphoneRegistrationNone,
		LinphoneRegistrationProgress,
		LinphoneRegistrationOk,
		LinphoneRegistrationCleared,
		LinphoneRegistrationFailed
	}
	public enum LinphoneCallStatus {
		LinphoneCallSuccess,
		LinphoneCallAborted,
		LinphoneCallMissed,
		LinphoneCallDeclined
	}
	public enum LinphoneCallState {
		LinphoneCallIdle,
		LinphoneCallIncomingReceived,
		LinphoneCallOutgoingInit,
		LinphoneCallOutgoingProgress,
		LinphoneCallOutgoingRinging,
		LinphoneCallOutgoingEarlyMedia,
		LinphoneCallConnected,
		LinphoneCallStreamsRunning,
		LinphoneCallPausing,
		LinphoneCallPaused,
		LinphoneCallResuming,
		LinphoneCallRefered,
		LinphoneCallError,
		LinphoneCallEnd,
		LinphoneCallPausedByRemote,
		LinphoneCallUpdatedByRemote,
		LinphoneCallIncomingEarlyMedia,
		LinphoneCallUpdating,
		LinphoneCallReleased,
		LinphoneCallEarlyUpdatedByRemote,
		LinphoneCallEarlyUpdating
	}
	public enum LinphoneStreamType {
		LinphoneStreamTypeAudio,
		LinphoneStreamTypeVideo,
		LinphoneStreamTypeBfcp,
		LinphoneStreamTypeContent,
		LinphoneStreamTypeFecc,
		LinphoneStreamTypeText,
		LinphoneStreamTypeUnknown
	}
	/// <summary>
	/// Default sequential layout means the native side sees fields in declared order, so adding,
	/// removing or reordering fields shifts every later offset. The status field is marshaled as
	/// its underlying int, so the member order of LinphoneCallStatus fixes the values read here.
	/// </summary>
	public struct CallLogItem {
		/// <summary>
		/// ByValTStr embeds the string as a fixed 256-character buffer inside the struct instead of
		/// a pointer, so longer text cannot fit whole.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string farEndCallNumber;

		public ulong startTime;

		public ulong directory;

		public ulong duration;

		public LinphoneCallStatus status;

		public int isVideoCall;
	}
	/// <summary>
	/// cstate and reason are read as the ints behind LinphoneCallState and LinphoneReason, so those
	/// enums must keep their declared order; for example LinphoneCallEnd is 13 and
	/// LinphoneReasonBusy is 6.
	/// </summary>
	public struct SDKCallStateParams {
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string remoteAddress;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string message;

		public LinphoneCallState cstate;

		public LinphoneReason reason;

		public int isContentActive;

		public int audioOnly;

		public int isContentSending;

		public int isBigConfMode;

		public int isRemoteMuted;
	}
	/// <summary>
	/// Fields sit in declared order: the 64- and 32-character string buffers first, then the 8-byte
	/// ulong counters, then the 4-byte float and int fields.
	/// </summary>
	public struct StreamStats {
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
		public string sendVideoSize;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
		public string recvVideoSize;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public string streamType;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public string codec;

		public ulong packet_recv;

		public ulong packet_send;

		public ulong packet_recv_loss;

		public ulong packet_sender_loss;

		public ulong packet_discard;

		public ulong packet_outtime;

		public ulong packet_bad;

		public float sender_loss_rate;

		public float recv_loss_reate;

		public int upload_bw;

		public int download_bw;

		public int send_frame_rate;

		public int receive_frame_rate;

		public int setting_upload_call_rate;

		public int setting_download_call_rate;

		public int isEncrypted;
	}
}
namespace EasyVideoWin.View {
	public enum BackScreenColorEnum {
		Black,
		White,
		Transparency,
		Local
	}
	public enum InkCanvasCursorEnum {
		DEFAULT,
		PEN,
		ERASER
	}
	/// <summary>
	/// Whiteboard is pinned to 1 and ScreenShare follows as 2, so the zero value,
	/// default(ShareContentMode), names no member.
	/// </summary>
	public enum ShareContentMode {
		Whiteboard = 1,
		ScreenShare
	}
	public enum ButtonStatus {
		None,
		Selected,
		Show,
		Hide
	}
	/// <summary>
	/// Each value equals the number in its name, so (int)CallRate.CallRate_1536 gives 1536, and an
	/// int rate converts straight back when it matches one of the seven members.
	/// </summary>
	public enum CallRate {
		CallRate_384 = 384,
		CallRate_512 = 512,
		CallRate_768 = 768,
		CallRate_1024 = 1024,
		CallRate_1536 = 1536,
		CallRate_2048 = 2048,
		CallRate_4096 = 4096
	}
	public enum PenColor {
		Black,
		White,
		Blue,
		Green,
		Yellow,
		Orange,
		Red,
		Purple,
		Lake,
		Pink,
		Light_Blue,
		Light_Green
	}
}
namespace EasyVideoWin.SdkWrapper {
	/// <summary>
	/// Config access is keyed by section and key strings; the four call-related methods return int
	/// results whose meaning is set by the implementing class.
	/// </summary>
	internal interface ISdkWrapper {
		void sdkInitialize(string path);

		void sdkConfigSync();

		string sdkConfigGetString(string section, string key);

		void sdkConfigSetString(string section, string key, string value);

		int sipRegister(string domain, string displayname, string username, string passwd, string protocol);

		int dialOutCall(string address, bool isVideoEnabled);

		int acceptCall(string address);

		int terminateCall(string address);
	}
}

/*
 * Carries one call-state change as an immutable event argument. The constructor copies each value
 * into a get-only property, so no handler can alter what the others see.
 */
using System;

namespace EasyVideoWin.SdkWrapper
{
    /// <summary>
    /// One call-state report from the engine, with its flags already turned into bools by
    /// SdkWrapper.myCall_state_changed.
    /// </summary>
    internal class SDKCallStateChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Five bool parameters follow address in a row, so call sites must keep this exact order;
        /// swapping two of them still compiles.
        /// </summary>
        public SDKCallStateChangeEventArgs(LinphoneCallState state, string message, string address, bool isContentActive, bool audioOnly, bool isContentSending, bool isBigConf, bool isRemoteMuted, LinphoneReason reason)
        {
            State = state;
            Message = message;
            Address = address;
            this.isContentActive = isContentActive;
            this.audioOnly = audioOnly;
            this.isContentSending = isContentSending;
            this.isBigConf = isBigConf;
            this.isRemoteMuted = isRemoteMuted;
            this.reason = reason;
        }

        public LinphoneCallState State { get; }
        public string Message { get; }
        public string Address { get; }
        public bool isContentActive { get; }
        public bool audioOnly { get; }
        public bool isContentSending { get; }
        public bool isBigConf { get; }
        public bool isRemoteMuted { get; }
        public LinphoneReason reason { get; }
    }
}

namespace Facebook.Unity
{
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// The IResult constraint means every callback can read Error, Cancelled and the raw result.
    /// </summary>
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    /// <summary>
    /// The bool tells whether Unity is currently shown.
    /// </summary>
    public delegate void HideUnityDelegate(bool isUnityShown);

    /// <summary>
    /// Only these three verbs can be passed as a method.
    /// </summary>
    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    public interface IAppLinkResult : IResult
    {
        /// <summary>
        /// Gets the url string.
        /// </summary>
        /// <value>The url.</value>
        string Url { get; }

        /// <summary>
        /// Gets the target url.
        /// </summary>
        /// <value>The target URL.</value>
        string TargetUrl { get; }

        /// <summary>
        /// Gets the app link ref.
        /// </summary>
        /// <value>The ref.</value>
        string Ref { get; }

        /// <summary>
        /// Gets the extras.
        /// </summary>
        /// <value>The extras.</value>
        IDictionary<string, object> Extras { get; }
    }

    public interface IAppRequestResult : IResult
    {
        /// <summary>
        /// Gets the Request ID.
        /// </summary>
        /// <value>The Request ID.</value>
        string RequestID { get; }

        /// <summary>
        /// Gets the Recipients.
        /// </summary>
        /// <value>The Recipient user ID's.</value>
        IEnumerable<string> To { get; }
    }

    public interface IGraphResult : IResult
    {
        /// <summary>
        /// Gets the result list.
        /// </summary>
        IList<object> ResultList { get; }
    }

    public interface IGroupCreateResult : IResult
    {
        /// <summary>
        /// Gets the ID of the created group.
        /// </summary>
        /// <value>The ID of the group.</value>
        string GroupId { get; }
    }

    /// <summary>
    /// Internal-only result that carries a CallbackId alongside the IResult members.
    /// </summary>
    internal interface IInternalResult : IResult
    {
        string CallbackId { get; }
    }

    public interface ILoginResult : IResult
    {
        /// <summary>
        /// Gets the access token result from the login.
        /// </summary>
        AccessToken AccessToken { get; }
    }

    /// <summary>
    /// Defines the properties of the result object that is returned from a call.
    /// </summary>
    public interface IResult
    {
        /// <summary>
        /// Gets the error string for the result if any.
        /// </summary>
        string Error { get; }

        /// <summary>
        /// Gets a dictionary of the result of the call as a result of making a call.
        /// </summary>
        IDictionary<string, object> ResultDictionary { get; }

        /// <summary>
        /// Gets the raw result from the call.</summary>
        /// <value>The raw result.</value>
        string RawResult { get; }

        /// <summary>
        /// Gets a value indicating whether the call was cancelled.
        /// </summary>
        /// <value>true if cancelled; otherwise, false.</value>
        bool Cancelled { get; }
    }

    public interface IShareResult : IResult
    {
        /// <summary>
        /// Gets the Post ID.
        /// </summary>
        string PostId { get; }
    }

    /// <summary>
    /// Takes no arguments and receives no result.
    /// </summary>
    public delegate void InitDelegate();

    /// <summary>
    /// Implicit values are SEND = 0, ASKFOR = 1, TURN = 2. The trailing comma is legal.
    /// </summary>
    public enum OGActionType
    {
        SEND,
        ASKFOR,
        TURN,
    }

    /// <summary>
    /// AUTOMATIC is 0, so an unassigned field of this type means AUTOMATIC.
    /// </summary>
    public enum ShareDialogMode
    {
        AUTOMATIC,
        NATIVE,
        WEB,
        FEED
    }
}

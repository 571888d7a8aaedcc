// Stand-in for the Facebook SDK's result types, written for this project.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    /// <summary>The answer to an SDK call: an Error text (null on success) or the answer's fields.</summary>
    public interface IResult
    {
        string Error { get; }

        IDictionary<string, object> ResultDictionary { get; }
    }

    /// <summary>The answer to a Graph API request; Texture holds a downloaded picture.</summary>
    public interface IGraphResult : IResult
    {
        Texture Texture { get; }
    }

    /// <summary>The answer to a log-in.</summary>
    public interface ILoginResult : IResult
    {
    }

    /// <summary>The answer to a feed share.</summary>
    public interface IShareResult : IResult
    {
    }

    /// <summary>The one result class behind every result interface.</summary>
    internal class Result : IGraphResult, ILoginResult, IShareResult
    {
        public Result(IDictionary<string, object> resultDictionary)
        {
            ResultDictionary = resultDictionary;
        }

        public Result(string error)
        {
            Error = error;
            ResultDictionary = new Dictionary<string, object>();
        }

        public string Error { get; private set; }

        public IDictionary<string, object> ResultDictionary { get; private set; }

        public Texture Texture { get; set; }
    }
}

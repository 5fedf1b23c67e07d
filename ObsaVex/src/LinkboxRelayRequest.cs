/*
 * Serializable records carry an HTTP URL, body and keys to relay, and the status and body that
 * come back.
 */
using System;

namespace ObsaVex
{
    [Serializable]
    class LinkboxRelayRequest
    {
        public string httpUrl;
        public string httpContent;
        public string keys;
    }

    [Serializable]
    class LinkboxRelayResponse
    {
        public int httpStatusCode = 0;
        public string httpContent;
        public string keys;
    }    
}

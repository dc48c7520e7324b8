/*
 * Plain value type holding an AWS region endpoint, an alias ID, a player-session cap and a domain.
 */
using UnityEngine;

using Amazon;
using Amazon.Runtime;

namespace FIX.Zendano
{
    public struct AWSConfig
    {
        public RegionEndpoint Region;
        public string         AliasID;
        public int            MaxPlayerSessions;
        public string         Domain;
    }
}

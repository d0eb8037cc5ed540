/*
 * Holds the identity of a session, fixed when it is created, plus an invalid flag that callers set
 * once the service answers 401.
 */
using System;

namespace BrideDor.PwaService
{
    public class Session
    {
        internal Session(long? id, string name, string licenceCode)
        {
            Id = id;
            Name = name;
            LicenceCode = licenceCode;
        }

        public long? Id { get; }
        public string Name { get; }
        public string LicenceCode { get; }
        public bool IsInvalid { get; set; }
        internal DateTime? ForbiddenUntil { get; set; }
    }
}

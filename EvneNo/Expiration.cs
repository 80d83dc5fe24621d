/*
 * Tracks a local-time point after which something is no longer valid; the minutes-based
 * constructor and Refresh set it to now plus ValidityTime minutes.
 */
using System;

namespace EvneNo
{
    public class Expiration
    {
        public Expiration(double validityTime)
        {
            ValidityTime = validityTime;

            Refresh();
        }

        public Expiration(DateTime expiration)
        {
            ExpirationTime = expiration;
        }


        public DateTime ExpirationTime { get; private set; }

        public double ValidityTime { get; }

        public void Refresh()
        {
            ExpirationTime = DateTime.Now.AddMinutes(ValidityTime);
        }

        public bool IsValid => ExpirationTime > DateTime.Now;
    }
}

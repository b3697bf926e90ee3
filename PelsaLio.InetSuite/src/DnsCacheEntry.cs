using System;
using System.Collections.Generic;

namespace PelsaLio.InetSuite
{
    /// <summary>
    /// Holds the three record sections of one cached reply together with the time the entry was
    /// made, which all expiry checks count from.
    /// </summary>
    public class DnsCacheEntry
    {
        string name;
        int recordType;

        DnsRecordList nameServers;
        DnsRecordList answers;
        DnsRecordList additionalRecords;

        DateTime createdOn;

        /// <summary>
        /// Constructs a new DnsCacheEntry object.
        /// </summary>
        public DnsCacheEntry()
        {
            nameServers = new DnsRecordList();
            answers = new DnsRecordList();
            additionalRecords = new DnsRecordList();

            // Local time is used here and in CheckExpired, so both sides of each comparison use
            // the same clock.
            createdOn = DateTime.Now;
        }

        /// <summary>
        /// Clears this object.
        /// </summary>
        public void Clear()
        {
            // Clear leaves createdOn alone, so reloading an entry keeps its original age.
            name = String.Empty;
            recordType = 0;

            nameServers.Clear();
            answers.Clear();
            additionalRecords.Clear();
        }

        /// <summary>
        /// An entry is expired once it is older than maxCacheTTL seconds or older than the TTL of
        /// any record in the list. For example, with maxCacheTTL 3600 and a record TTL of 300, it
        /// expires after 300 seconds.
        /// </summary>
        bool CheckExpired(DnsRecordList records, int maxCacheTTL)
        {
            if (CreatedOn.AddSeconds(maxCacheTTL) < DateTime.Now)
            {
                return true;
            }

            // An empty list can only expire through maxCacheTTL.
            foreach (DnsRecord record in records)
            {
                if (CreatedOn.AddSeconds(record.TTL) < DateTime.Now)
                {
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Checks if any of the cached answers or referrals are expired.
        /// </summary>
        /// <param name="maxCacheTTL">The maximun TTL for cache.</param>
        /// <returns><b>true</b> if the entry or any of its records (Answers, NameServers and AdditionalRecords) is expired.</returns>
        public bool IsExpired(int maxCacheTTL)
        {
            // Short-circuits, so the later lists are checked only while the earlier ones are still
            // fresh.
            return CheckExpired(Answers, maxCacheTTL) || CheckExpired(NameServers, maxCacheTTL) || CheckExpired(AdditionalRecords, maxCacheTTL);
        }

        /// <summary>
        /// Loads data from the <b>DnsMessage</b> object.
        /// </summary>
        /// <param name="cachedResponse">The source of DNS records.</param>
        public void Load(DnsMessage cachedResponse)
        {
            // Clearing first stops records from an earlier load from mixing with the new ones.
            Clear();
            // Name and type are taken only when there is exactly one query; otherwise they stay
            // cleared.
            if (cachedResponse.Queries.Count == 1)
            {
                name = cachedResponse.Queries[0].Name;
                recordType = cachedResponse.Queries[0].RecordType;
            }
            cachedResponse.Answers.CopyTo(answers);
            cachedResponse.NameServers.CopyTo(nameServers);
            cachedResponse.AdditionalRecords.CopyTo(additionalRecords);
        }

        /// <summary>
        /// Gets or sets the DNS record name.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        /// <summary>
        /// Gets or sets the DNS record type.
        /// </summary>
        public int RecordType
        {
            get
            {
                return recordType;
            }
            set
            {
                recordType = value;
            }
        }

        /// <summary>
        /// Gets a list of DNS Answer records.
        /// </summary>
        public DnsRecordList Answers
        {
           get
           {
               return answers;
           }
        }

        /// <summary>
        /// Gets a list of name servers.
        /// </summary>
        public DnsRecordList NameServers
        {
            get
            {
                return nameServers;
            }
        }

        /// <summary>
        /// Gets a list of additional DNS records.
        /// </summary>
        public DnsRecordList AdditionalRecords
        {
            get
            {
                return additionalRecords;
            }
        }

        /// <summary>
        /// Gets or sets a date of creation.
        /// </summary>
        public DateTime CreatedOn
        {
            get
            {
                return createdOn;
            }
            set
            {
                createdOn = value;
            }
        }
    }
}

using SQLite4Unity3d;
using System;
using UnityEngine;

namespace ZaltaZa
{
    public class ServerTime
    {

        [PrimaryKey]
        public int id { get; set; }
        public DateTime server_time { get; set; }

        public string serverTimeString()
        {
            // Format is fixed and culture-invariant; HH gives 24-hour time, so 13:05
            // prints as "13:05", not "01:05".
            return this.server_time.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}

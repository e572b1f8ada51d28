/*
 * Maps one data row about a stored file to an item for display. The id comes from Link, and path,
 * file name and users become strings, or null when the value is not a string. The date is
 * formatted as dd-MM-yyyy HH:mm, and HasSign is true when sig is not DBNull.
 */
using System;
using System.Data;
using System.Web;
using Allabex.MCUB;

namespace Allabex.MCUB.Models
{
    public class DocSourceItem
    {
        public int Id { get; set; }
        public string Path { get; set; }
        public string Filename { get; set; }
        public string User { get; set; }
        public string Date { get; set; }
        public bool HasSign { get; set; }

        public DocSourceItem(DataRow dr)
        {
            this.Id = (int)dr["Link"];
            this.Path = dr["PATH"] as string;
            this.Filename = dr["FILENAME"] as string;
            // The DateTime cast throws when DATE is DBNull.
            this.Date = ((DateTime)dr["DATE"]).ToString("dd-MM-yyyy HH:mm");
            this.User = dr["USERS"] as string;
            this.HasSign = dr["sig"] != DBNull.Value;
        }
    }    
}

/*
 * Holds one chart's titles, container name, column colour and axis labels, with its rows as
 * DiagramTable items in a list the constructor starts empty.
 */
using System.Web;
using System.Collections.Generic;

namespace Allabex.MCUB.Models
{
    public class Diagram
    {
        public string Title { get; set; }
        public string ContainerName { get; set; }
        public List<DiagramTable> Data { get; set; }
        public string ColumnColor { get; set; }
        public string AxisXTitle { get; set; }
        public string AxisYTitle { get; set; }
        public string AxisYoffset { get; set; }
        public Diagram()
        {
            this.Data = new List<DiagramTable>();
        }
    }
}

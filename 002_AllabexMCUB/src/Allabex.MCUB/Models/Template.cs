/*
 * Loads a page template and its containers from mcub_container joined to mcub_templates, ordered
 * by the orders column, and lets callers look up a container by id. The template's id and name
 * come from the first row, and each container is given the same MenuItem as the template.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using Allabex.DWH2.Base;

namespace Allabex.MCUB.Models
{
	public class Template
	{
		public MenuItem MenuItem { get; set; }

		public Template()
		{
			MenuItem = null;
		}

		public Template(int p, MenuItem mi)
		{
			MenuItem = mi;

			DataSet ds = SqlCommon.ExecuteDataSet(String.Format(
				@"
				SELECT t.id as template_id, t.name as template_name, c.id as container_id, c.orders, c.width
				FROM mcub_container c
				LEFT JOIN mcub_templates t ON t.id=c.template_id
				WHERE t.id={0}
				ORDER BY orders", p));

			DataTable tbl = ds.Tables[0];
			// With no rows, Id stays 0, Name stays null and Containers ends up empty.
			if (tbl.Rows.Count > 0)
			{
				DataRow row = tbl.Rows[0];
				Id = (Int32)row["template_id"];
				Name = row["template_name"] as string;
			}

			Containers = new List<Container>();

			foreach (DataRow row in tbl.Rows)
			{
				var container = new Container
				{
					Id = (Int32)row["container_id"],
					Width = (Int32)row["width"],
					Orders = (Int32)row["orders"]
				};
				container.MenuItem = this.MenuItem;
				Containers.Add(container);
			}
		}

		public Int32 Id { get; set; }
		public string Name { get; set; }
		public List<Container> Containers { get; set; }

		/// <summary>
		/// Linear search that returns the first container with this id, or null when none matches.
		/// </summary>
		public Container ContainerById(Int32 id)
		{
			foreach(var container in Containers)
				if(container.Id==id)
					return container;
			return null;
		}
	}
}

using System;
using System.Data;

namespace Allabex.MCUB.Models
{
	/// <summary>
	/// Класс для хранения элемента списка источников документов
	/// </summary>
	public class DocSourceItem
	{
		/// <summary>
		///	Идентификатор документа (Документ-образ)
		/// </summary>
		public int Id { get; set; }
		/// <summary>
		/// Путь к файлу
		/// </summary>
		public string Path { get; set; }
		/// <summary>
		///	Имя файла
		/// </summary>
		public string Filename { get; set; }
		/// <summary>
		///	Пользователь
		/// </summary>
		public string User { get; set; }
		/// <summary>
		///	Дата
		/// </summary>
		public string Date { get; set; }
		/// <summary>
		///	Признак наличия зашифрованной версии документа
		/// </summary>
		public bool HasSign { get; set; }

		public DocSourceItem( DataRow dr )
		{
			// Direct casts throw if Link or DATE is DBNull, while the as-string columns below
			// become null instead.
			Id = (int) dr[ "Link" ];
			Path = dr[ "PATH" ] as string;
			Filename = dr[ "FILENAME" ] as string;
			Date = ( (DateTime) dr[ "DATE" ] ).ToString("dd-MM-yyyy HH:mm");
			User = dr[ "USERS" ] as string;
			// Only the presence of sig is checked; its content is never read.
			HasSign = dr[ "sig" ] != DBNull.Value;
		}
	}

}

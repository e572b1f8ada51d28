namespace Allabex.MCUB.Models
{
	using System;
    using System.Data;
    
	/// <summary>
    /// Класс описант одну запись сообщений из базы данных. 
	/// </summary>
	public class TwDirectMessage
	{
		/// <summary>
		/// Идентификатор отправителя
		/// </summary>
		public long FromId { get; set; }

		/// <summary>
		/// Идентификатор получателя
		/// </summary>
		public long ToId { get; set; }

		/// <summary>
		/// Дата и время записи сообщения в текстовом представлении
		/// </summary>
		public string Date { get; set; }

		/// <summary>
		/// Тест сообщения
		/// </summary>
		public string Text { get; set; }

		public TwDirectMessage(DataRow dr) 
		{
			// Unboxing requires bigint ids and a datetime date; DBNull there throws. A DBNull text
			// becomes null.
			FromId = (long)dr["from_id"];
			ToId = (long)dr["to_id"];
			Date = ((DateTime)dr["date"]).ToString("dd-MM-yyyy HH:mm");
			Text = dr["text"] as string;
		}
	}
}

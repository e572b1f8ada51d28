/*
 * Connects the current user to a Twitter account. It covers PIN-based OAuth authorization, reading
 * and sending direct messages and statuses, and copying them into the mcub_twitter_messages and
 * mcub_twitter_statuses tables. Consumer credentials come from application parameters and the
 * access token from the user's own parameters. Both are built lazily and kept per instance, and
 * account calls go through the fluent property, which throws until DoAccess has stored a token.
 * AccessRequest must run before DoAccess. The Reread methods fetch items newer than an id saved in
 * user parameters, store them and move that id forward. GetMessages and GetLastTenDirectMessages
 * then read only from the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Allabex.MCUB.Core;

using TweetSharp;
using TweetSharp.Model;
using TweetSharp.Twitter.Model;
using TweetSharp.Twitter.Fluent;
using TweetSharp.Twitter.Extensions;
using TweetSharp.Twitter.Service;
using System.Data;
using System.Collections;

namespace Allabex.MCUB.Models
{
	/// <summary>
	/// Класс для работы с сервисом twitter
	/// </summary>
	public class Twitter
	{
		private TwitterClientInfo _clientinfo;
		private TwitterClientInfo clientinfo
		{
			get
			{
				if (_clientinfo == null)
				{
					// Built on first use from application parameters; the client name defaults to
					// "mcub" and the keys default to empty.
					_clientinfo = new TwitterClientInfo {ClientName = Base.GetParam("Twitter.ClientName", "mcub"), ConsumerKey = Base.GetParam("Twitter.ConsumerKey", ""), ConsumerSecret = Base.GetParam("Twitter.ConsumerSecret", "")};
				}
				return _clientinfo;
			}
		}

		private IFluentTwitter _fluent;
		private IFluentTwitter fluent
		{
			get
			{
				if (_fluent == null)
				{
					// Both values are written by DoAccess. If either is empty, an exception is
					// thrown before any request is made.
					string token = Base.Vars.User.GetParam("Twitter.Token", "");
					string tokensecret = Base.Vars.User.GetParam("Twitter.TokenSecret", "");
					if (string.IsNullOrEmpty(token) || string.IsNullOrEmpty(tokensecret))
					{
						throw new Exception("Авторизация для Twitter'а не настроена!");
					}
					
					// Created once per instance, with automatic retries and a 20-second timeout.
					_fluent = 
						FluentTwitter.CreateRequest(clientinfo).Configuration
							.UseAutomaticRetries().Configuration
							.TimeoutAfter(new TimeSpan(0, 0, 20)).Configuration
						.AuthenticateWith(token, tokensecret);
				}
				// Every access checks the result of the last request on this object. A network or
				// Twitter error is thrown as an exception, so one failed call makes later uses of
				// this instance throw too.
				if (_fluent.Result != null)
				{
					if (_fluent.Result.IsNetworkError || _fluent.Result.IsTwitterError)
					{
						throw new Exception(_fluent.Result.AsError().ErrorMessage);
					}
				}
				return _fluent;
			}
		}
		
		public Twitter()
		{
		}
		
		/* Авторизация приложения в Twitter'е */
		public TwitterPreAuthData AccessRequest()
		{
			//запрос на авторизацию
			var requestService = new TwitterService(clientinfo);
			// First step of authorization: returns the URL where the user gets a PIN, plus the
			// request token pair that the caller must hand back to DoAccess.
			OAuthToken requestToken = requestService.GetRequestToken();
			string preLoginUrl = requestService.GetAuthorizationUrl(requestToken);
			TwitterPreAuthData data = new TwitterPreAuthData
			{
				Url = preLoginUrl,
				PublicToken = requestToken.Token,
				SecretToken = requestToken.TokenSecret
			};
			return data;
		}

		public bool DoAccess(string pin, string PublicToken, string SecretToken)
		{
			// Second step: the request token pair and the trimmed PIN are exchanged for an access
			// token. The token, secret, user id and screen name are stored in user parameters,
			// where fluent and the queries below read them. The parameters are written before the
			// result is checked; the return value only tells whether the service reported an
			// error.
			var requestService = new TwitterService(new TwitterClientInfo { ClientName = Base.GetParam("Twitter.ClientName", "mcub"), ConsumerKey = Base.GetParam("Twitter.ConsumerKey", ""), ConsumerSecret = Base.GetParam("Twitter.ConsumerSecret", "") });
			var requestToken = new OAuthToken { Token = PublicToken, TokenSecret = SecretToken };
			var accessToken = requestService.GetAccessToken(requestToken, pin.Trim());

			Base.Vars.User.SetParam("Twitter.Token", accessToken.Token);
			Base.Vars.User.SetParam("Twitter.TokenSecret", accessToken.TokenSecret);
			Base.Vars.User.SetParam("Twitter.UserId", accessToken.UserId);
			Base.Vars.User.SetParam("Twitter.ScreenName", accessToken.ScreenName);

			return requestService.Error == null;  //  есть ошибка - возвращает false
		}

		public IEnumerable<TwitterUser> GetFollowers()
		{
			// If no request is built, an empty list is returned instead of null.
			var request = fluent.Users().GetFollowers().AsJson();
			if (request != null)
			{
				return request.Request().AsUsers();
			}
			return new List<TwitterUser>();
		}

		private void DirectMessageInsertToDB(TwitterDirectMessage message)
		{
			// A row is inserted only when its id is not stored yet, so re-reading overlapping
			// ranges adds no duplicates. Single quotes in the text are doubled to fit inside the
			// SQL literal.
			SqlCommon.ExecuteNonQuery(string.Format(@"
				if not exists ( select id from mcub_twitter_messages where id={0} )
				INSERT INTO mcub_twitter_messages([id],[from_id],[to_id],[date],[text])
						VALUES ({0},{1},{2},'{3}','{4}')",
				message.Id,
				message.SenderId,
				message.RecipientId,
				message.CreatedDate.ToString("yyyyMMdd HH:mm:ss"),
				(message.Text ?? "").Replace("'", "''")));
		}

		private void StatusInsertToDB(TwitterStatus status)
		{
			// Before inserting, the SQL follows InReplyToStatusId upward from the parent, at most
			// 100 steps, and stores the root as TopStatusId. Example: C replies to B, and B
			// replies to A, which has no parent. Starting at B, @s moves to A, then stops, so C
			// gets TopStatusId A. A status with no parent gets a null root. IsFavorited is written
			// as the bool's text, so GetMessages compares it with 'True'.
			SqlCommon.ExecuteNonQuery(string.Format(@"
				declare @s bigint
				set @s={2}--parent
				declare @i int
				set @i=0

				while @i<100
				begin
					if exists (select id from mcub_twitter_statuses where id=@s and InReplyToStatusId is not null)
					begin
						select @s=InReplyToStatusId from mcub_twitter_statuses where id=@s
						--select @s;
					end
					else
					begin
						set @i=100
					end
					select @i=@i+1
				end
				--select @s

				if not exists ( select id from mcub_twitter_statuses where Id={0} )
				INSERT INTO mcub_twitter_statuses([Id],[CreatedDate],[InReplyToStatusId],[Text],[UserId],[UserName],[UserScreenName],[IsFavorited],[TopStatusId],[ProfileImageUrl],[IsRead])
						VALUES ({0},'{1}',{2},'{3}',{4},'{5}','{6}','{7}',@s,'{8}',0)",
				status.Id,
				status.CreatedDate.ToString("yyyyMMdd HH:mm:ss"),
				status.InReplyToStatusId.HasValue?status.InReplyToStatusId.ToString():"null",
				status.Text.Replace("'", "''"),
				status.User.Id,
				status.User.Name.Replace("'", "''"),
				status.User.ScreenName.Replace("'", "''"),
				status.IsFavorited,
				(status.User.ProfileImageUrl ?? "").Replace("'", "''")));
		}
		
		public bool RereadDirectMessages()
		{
			// Since is the highest direct-message id saved so far, or 0 if none. Received and then
			// sent messages newer than it are stored while the maximum id is tracked. That maximum
			// is saved only if it grew. Sent messages are fetched only when the received list is
			// not null, and the method returns true in every case.
			long lastDirectId = Convert.ToInt64(Base.Vars.User.GetParam("Twitter.LastDirectMessage", "0"));

			long Since = lastDirectId;
			var request = fluent.DirectMessages().Received().Since(Since).AsJson();
			IEnumerable<TwitterDirectMessage> dms = request.Request().AsDirectMessages();
			if (dms != null)
			{
				foreach (var dm in dms)
				{
					if (dm.Id > lastDirectId)
					{
						lastDirectId = dm.Id;
					}
					DirectMessageInsertToDB(dm);
				}

				request = fluent.DirectMessages().Sent().Since(Since).AsJson();
				dms = request.Request().AsDirectMessages();
				if (dms != null)
				{
					foreach (var dm in dms)
					{
						if (dm.Id > lastDirectId)
						{
							lastDirectId = dm.Id;
						}
						DirectMessageInsertToDB(dm);
					}
				}
				if (lastDirectId > Since)
				{
					Base.Vars.User.SetParam("Twitter.LastDirectMessage", lastDirectId.ToString());
				}
			}

			return true;
		}

		/// <summary>
		/// 10 последних сообщений
		/// </summary>
		/// <param name="anotherId">UID второго участника в переписке</param>
		public IEnumerable<TwDirectMessage> GetLastTenDirectMessages(long anotherId)
		{
			var result = new List<TwDirectMessage>();
			string screenName = Base.Vars.User.GetParam("Twitter.ScreenName", "N/A");
			// Picks the ten newest messages in either direction between the saved user id and
			// anotherId, newest first.
			long userId = Convert.ToInt64(Base.Vars.User.GetParam("Twitter.UserId", "0"));

			// Достать 10 последних сообщений, и
			DataSet rs = SqlCommon.ExecuteDataSet(string.Format(@"SELECT TOP(10) * from mcub_twitter_messages
				WHERE (from_id={0} AND to_id={1}) OR (from_id={1} AND to_id={0})
				ORDER BY id DESC", userId, anotherId));
			
			foreach (DataRow message in rs.Tables[0].Rows)
			{
				result.Add(new TwDirectMessage(message));
			}

			return result;
		}

		/// <summary>
		/// Отправить сообщение
		/// </summary>
		/// <param name="screenName">Комуе</param>
		/// <param name="id">Id операции</param>
		/// <param name="text">Текст</param>
		public bool SendDirectMessage(string screenName, long id, string text)
		{
			// An error result returns false and stores nothing. Otherwise the sent message is
			// inserted, so it shows up in GetLastTenDirectMessages without a re-read.
			var request = fluent.DirectMessages().Send(screenName, text).Request();
			
			if (request.AsError() != null)
			{
				return false;
			}

			TwitterDirectMessage newMessage = request.AsDirectMessage();
			if (newMessage != null)
			{
				DirectMessageInsertToDB(newMessage);
			}
			return true;
		}

		/// <summary>
		/// Написать что-то в свой статус
		/// </summary>
		/// <param name="text">Текст нового статуса</param>
		/// <param name="id">Результат операции</param>
		public bool StatusUpdate(string text, long id = 0)
		{
			string screenname;
			// A nonzero id makes this a reply. The author of that stored status is put in front as
			// @name, and the request is marked as a reply. Example: id 5 stored with
			// UserScreenName bob and text "hi" sends "@bob hi".
			if (id != 0)
			{
				screenname = SqlCommon.ExecuteScalar(string.Format("SELECT UserScreenName FROM mcub_twitter_statuses WHERE id={0}", id));
				text = string.Format("@{0} {1}", screenname, text);
			}
			var request = fluent.Statuses().Update(text);
			if (id != 0)
			{
				request = request.InReplyToStatus(id);
			}
			
			TwitterResult result = request.Request();
			if (result.IsFailWhale || result.IsTwitterError || result.IsNetworkError)
			{
				return false;
			}

			//проставить избранное
			result = fluent.Favorites().Favorite(result.AsStatus().Id).Request();
			if (result.IsFailWhale || result.IsTwitterError || result.IsNetworkError)
			{
				return false;
			}

			StatusInsertToDB(result.AsStatus());

			return true;
		}

		/// <summary>
		/// Последние статусы
		/// </summary>
		public bool RereadStatuses()
		{
			// The default applies when no id has been saved yet. The timeline and the mentions are
			// both fetched from the same Since value.
			long lastStatusId = Convert.ToInt64(Base.Vars.User.GetParam("Twitter.LastStatusId", "20000000000000000"));
			
			long Since = lastStatusId; 
			//статусы из ленты
			var result = fluent.Statuses().OnUserTimeline().Since(Since).Request();
			if (result.IsFailWhale || result.IsTwitterError || result.IsNetworkError)
			{
				return false;
			}
			// Statuses are inserted in ascending id order. A parent in the same batch with a
			// smaller id is therefore stored first, and the root walk in StatusInsertToDB can find
			// it.
			var lst = result.AsStatuses().OrderBy(x => x.Id);
			foreach (var st in lst)
			{
				StatusInsertToDB(st);
				if (lastStatusId < st.Id)
				{
					lastStatusId = st.Id;
				}
				
			}
			
			//статусы с @упоминаниями
			result = fluent.Statuses().Mentions().Since(Since).Request();
			// A failure here returns false before the new id is saved. Timeline rows already
			// inserted stay, and are skipped as duplicates when fetched again.
			if (result.IsFailWhale || result.IsTwitterError || result.IsNetworkError)
			{
				return false;
			}
			lst = result.AsStatuses().OrderBy(x => x.Id);
			
			foreach (var st in lst)
			{
				StatusInsertToDB(st);
				if (lastStatusId < st.Id)
				{
					lastStatusId = st.Id;
				}
				
			}
			
			if (Since != lastStatusId)
			{
				Base.Vars.User.SetParam("Twitter.LastStatusId", lastStatusId.ToString());
			}
			
			return true;
		}
		
		
		/// <param name="parentMessage">0 - вывести избранное, другое значение - вывести сообщения в ветке</param>
		public List<TwStatus> GetMessages(long parentMessage = 0)
		{
			var lsResult = new List<TwStatus>();
			
			// With 0, the query returns the user's own favourited statuses that are not replies.
			// Otherwise it returns every status whose TopStatusId equals parentMessage, which is
			// the replies of that thread, not the root itself.
			long userId = Convert.ToInt64(Base.Vars.User.GetParam("Twitter.UserId", "0"));

			// Достать сообщения и ставим им "прочитано"
			DataSet rs = SqlCommon.ExecuteDataSet(string.Format(@"SELECT * from mcub_twitter_statuses
				WHERE 
				(	({1}=0 AND UserId={0} AND IsFavorited='True' AND InReplyToStatusId is null) OR
					({1}!=0 AND TopStatusId={1})
				)
				ORDER BY id DESC", userId, parentMessage));
			// The same filter marks the rows as read after they were selected, so the returned
			// rows still carry their earlier IsRead value.
			SqlCommon.ExecuteDataSet(string.Format(@"UPDATE mcub_twitter_statuses SET IsRead=1
				WHERE 
				(	({1}=0 AND UserId={0} AND IsFavorited='True' AND InReplyToStatusId is null) OR
					({1}!=0 AND TopStatusId={1})
				)
				", userId, parentMessage));

			foreach (DataRow message in rs.Tables[0].Rows)
			{
				TwStatus newMessage = new TwStatus(message);
				if (parentMessage == 0) //если выводим избранное
				{
					//всего сколько ответов было/сколько прочитано
					DataSet rsTops = SqlCommon.ExecuteDataSet(string.Format(@"SELECT IsRead from mcub_twitter_statuses
									WHERE TopStatusId={0}
									ORDER BY id DESC", newMessage.Id));
					// For each root, a separate query counts its thread's replies and how many of
					// them are read. Example: three replies read true, false, true give Replies 3
					// and CountOfReadReplies 2.
					int cntRead = 0;
					foreach (DataRow go in rsTops.Tables[0].Rows)
					{
						if ((bool)go["IsRead"])
						{
							cntRead++;
						}
					}
					newMessage.CountOfReadReplies = cntRead;
					newMessage.Replies = rsTops.Tables[0].Rows.Count;
				}
				
				lsResult.Add(newMessage);
			}			
			return lsResult;
		}

	}
}

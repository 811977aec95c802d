// Stand-in for the Android activity com.example.vksuspiciousactivity.VkTokenActivity (VK login, profile, friends): answers the SuspiciousVKWrapper object by UnitySendMessage, with the data of vk.json (or a test's answer); the login is kept on the phone (a token file under persistentDataPath) until log out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class VkTokenActivity
	{
		/// <summary>A test sets them: the answer to send by the wrapper's method name; a login answered so logs nobody in.</summary>
		public static readonly Dictionary<string, string> testAnswers = new Dictionary<string, string>();

		internal const string className = "com.example.vksuspiciousactivity.VkTokenActivity";
		const string receiver = "SuspiciousVKWrapper";
		const string notAuthorized = "{\"error\":{\"error_code\":5,\"error_msg\":\"User authorization failed\"}}";

		static JsonElement data;

		static string TokenFile => Path.Combine(Application.persistentDataPath, "vk_token");

		static bool loggedIn
		{
			get => File.Exists(TokenFile);
			set
			{
				if (value)
					File.WriteAllText(TokenFile, "logged in");
				else
					File.Delete(TokenFile);
			}
		}

		internal static object CallStatic(string method, object[] args)
		{
			if (method == "IsLoggedIn")
				return loggedIn;
			Debug.Log("VK activity: " + method + (args.Length > 0 ? " " + string.Join(",", args) : ""));
			switch (method) {
				case "Login":
					loggedIn = !testAnswers.ContainsKey("LogInResponse");
					Send("LogInResponse", "success");
					break;
				case "Logout":
					loggedIn = false;
					break;
				case "GetUserProfile":
					Send("ProfileResponse", Data("profile"));
					break;
				case "GetFriendList":
					Send("FriendListResponse", Data("friends"));
					Send("FriendListAppUsersResponse", Data("appUsers"));
					break;
				case "JoinGroup":
				case "InviteFriend":
					Send(method + "Response", loggedIn ? "{\"response\":1}" : notAuthorized);
					break;
				case "RequestUserOrigin":
					Send("UserOriginResponse", "1");
					break;
			}
			return null;
		}

		/// <summary>A reply of the VK API from vk.json, or its authorization error while logged out.</summary>
		static string Data(string name)
		{
			if (!loggedIn) return notAuthorized;
			if (data.ValueKind == JsonValueKind.Undefined)
				data = JsonSerializer.Deserialize<JsonElement>(File.ReadAllText(DataFile()));
			return data.GetProperty(name).GetRawText();
		}

		static string DataFile()
		{
			foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() }) {
				for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent) {
					var file = Path.Combine(dir.FullName, "stubs", "Services", "vk.json");
					if (File.Exists(file)) return file;
				}
			}
			throw new FileNotFoundException("stubs/Services/vk.json");
		}

		/// <summary>UnitySendMessage: delivered on the next frame to the wrapper's object.</summary>
		static void Send(string method, string text)
		{
			if (testAnswers.TryGetValue(method, out var answer))
				text = answer;
			Later.Run(() => {
				var target = GameObject.Find(receiver);
				if (target != null)
					target.SendMessage(method, text);
			});
		}
	}
}

// Stands in for the Steam wrapper (ManagedSteam, with its CallbackStructures, Exceptions and
// SteamTypes namespaces) and the Steamworks namespace that Scenario.cs imports. A sign-in stand-in
// written from SteamScript.cs: Initialize signs in the local user, whose id comes from the
// environment variable STEAM_ID (default 1) and persona name from STEAM_NAME (default the OS user
// name). It checks no ownership; the overlay never opens.
using System;
using ManagedSteam.CallbackStructures;
using ManagedSteam.Exceptions;
using ManagedSteam.SteamTypes;

namespace Steamworks
{
}

namespace ManagedSteam
{
	public delegate void CallbackEvent<T>(T value);

	public enum OverlayDialog
	{
		OWT_FRIENDADD
	}

	public interface IUser
	{
		SteamID GetSteamID();
	}

	public interface IFriends
	{
		event CallbackEvent<GameOverlayActivated> GameOverlayActivated;
		string GetPersonaName();
		void ActivateGameOverlay(OverlayDialog dialogType);
	}

	public class Steam
	{
		static bool loaded;

		// Raised by no one in the stand-in (see Update).
#pragma warning disable 0067
		public event Action<Exception> ExceptionThrown;
#pragma warning restore 0067

		public IFriends Friends { get; private set; }
		public IUser User { get; private set; }

		Steam(SteamID id, string personaName)
		{
			User = new LocalUser(id);
			Friends = new LocalFriends(personaName);
		}

		/// <summary>
		/// Signs in the local user. A second call before Shutdown or ReleaseManagedResources throws
		/// AlreadyLoadedException; a STEAM_ID that is not a number throws
		/// SteamInitializeFailedException.
		/// </summary>
		public static Steam Initialize()
		{
			if (loaded) {
				throw new AlreadyLoadedException("Steam is already initialized.");
			}
			ulong id = 1;
			string idText = Environment.GetEnvironmentVariable("STEAM_ID");
			if (!string.IsNullOrEmpty(idText) && !ulong.TryParse(idText, out id)) {
				throw new SteamInitializeFailedException("STEAM_ID is not a Steam id: " + idText);
			}
			string name = Environment.GetEnvironmentVariable("STEAM_NAME");
			if (string.IsNullOrEmpty(name)) {
				name = Environment.UserName;
			}
			loaded = true;
			return new Steam(new SteamID(id), name);
		}

		/// <summary>
		/// Delivers the callbacks that arrived since the last call. The stand-in raises none: its
		/// overlay never opens and nothing else reports.
		/// </summary>
		public void Update()
		{
		}

		public void ReleaseManagedResources()
		{
			loaded = false;
		}

		public void Shutdown()
		{
			loaded = false;
		}

		class LocalUser : IUser
		{
			SteamID id;

			public LocalUser(SteamID id)
			{
				this.id = id;
			}

			public SteamID GetSteamID()
			{
				return id;
			}
		}

		class LocalFriends : IFriends
		{
			string personaName;

#pragma warning disable 0067
			public event CallbackEvent<GameOverlayActivated> GameOverlayActivated;
#pragma warning restore 0067

			public LocalFriends(string personaName)
			{
				this.personaName = personaName;
			}

			public string GetPersonaName()
			{
				return personaName;
			}

			/// <summary>There is no overlay: nothing opens and no GameOverlayActivated follows.</summary>
			public void ActivateGameOverlay(OverlayDialog dialogType)
			{
			}
		}
	}
}

namespace ManagedSteam.SteamTypes
{
	public struct SteamID
	{
		ulong id;

		public SteamID(ulong id)
		{
			this.id = id;
		}

		public ulong AsUInt64
		{
			get { return id; }
		}

		public override string ToString()
		{
			return id.ToString();
		}
	}
}

namespace ManagedSteam.CallbackStructures
{
	public struct GameOverlayActivated
	{
		public bool Active { get; private set; }
	}
}

namespace ManagedSteam.Exceptions
{
	public class AlreadyLoadedException : Exception
	{
		public AlreadyLoadedException(string message) : base(message)
		{
		}
	}

	public class SteamInitializeFailedException : Exception
	{
		public SteamInitializeFailedException(string message) : base(message)
		{
		}
	}

	public class SteamInterfaceInitializeFailedException : Exception
	{
		public SteamInterfaceInitializeFailedException(string message) : base(message)
		{
		}
	}
}

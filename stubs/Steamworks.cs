// Stand-in for the Facepunch.Steamworks 1.x Client API: this machine has no Steam client, so a
// Client behaves as a running, signed-in one and keeps unlocked achievements in memory.
using System;
using System.Collections.Generic;

namespace Facepunch.Steamworks
{
    public enum OperatingSystem
    {
        Osx
    }

    public enum Architecture
    {
        x86,
        x64
    }

    public static class Config
    {
        // With no Steam client there is no platform to force.
        public static void ForcePlatform(OperatingSystem os, Architecture arch)
        {
        }
    }

    public class Client : IDisposable
    {
        /// <summary>
        /// appId is ignored and the client is always valid, whereas the real one is invalid when
        /// Steam cannot start.
        /// </summary>
        public Client(uint appId)
        {
            IsValid = true;
            Achievements = new Achievements();
            Overlay = new Overlay(Achievements);
        }

        public ulong SteamId { get; } = 76561197960287930UL;

        public bool IsValid { get; private set; }

        public Achievements Achievements { get; }

        public Overlay Overlay { get; }

        public void Dispose()
        {
            IsValid = false;
        }
    }

    public class Achievements
    {
        private readonly List<string> unlocked = new List<string>();

        internal IReadOnlyList<string> Unlocked
        {
            get { return unlocked; }
        }

        /// <summary>
        /// Any identifier unlocks and returns true; the real call gives false for an unknown one.
        /// </summary>
        public bool Trigger(string identifier, bool apply = true)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException(nameof(identifier));
            }
            if (!unlocked.Contains(identifier))
            {
                unlocked.Add(identifier);
                Console.WriteLine("Steam achievement unlocked: " + identifier);
            }
            return true;
        }
    }

    public class Overlay
    {
        private readonly Achievements achievements;

        internal Overlay(Achievements achievements)
        {
            this.achievements = achievements;
        }

        public void OpenAchievements(ulong steamid)
        {
            string list = achievements.Unlocked.Count == 0 ? "none" : string.Join(", ", achievements.Unlocked);
            Console.WriteLine("Steam overlay: achievements unlocked: " + list);
        }
    }
}

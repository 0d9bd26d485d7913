/*
 * Keeps the launcher's player profiles, each a numbered folder of .con settings files under the
 * launcher's Profiles directory. Init must run first: it sets the shared static paths, the
 * placeholder account and the list of existing document-folder sources, and fills the Default
 * folder with settings files. ReadAccounts then loads the numbered folders into the static
 * Accounts list. It imports profiles from the sources that are not yet known by copying and
 * converting their files into new folders, picks a default account on first run, and writes
 * password cache files. OnPlay and ResetTemporaryPasswords later work on that same shared list.
 */
using FH2Common;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;

namespace FH2Launcher.Configs
{
    /// <summary>
    /// Each instance is one profile folder. Instances come only from the two private constructors,
    /// through ReadAccount or as the single DummyAccount.
    /// </summary>
    public class PlayerAccount
    {
        /// <summary>
        /// Replacement written wherever IsUglyServerName rejects a stored server name.
        /// </summary>
        private const string GOOD_SERVER_NAME = "FH2 Server";

        public string Name { get; private set; }
        /// <summary>
        /// Display text built once by ToString and left null until its first call.
        /// </summary>
        public string StringRepr { get; private set; }
        public string DirPath { get; private set; }
        /// <summary>
        /// Last segment of DirPath, set through SetDirPath, for example "0003". The placeholder
        /// uses "*".
        /// </summary>
        public string Id { get; private set; }
        public string GameSpyNick { get; private set; }
        public string Email { get; private set; }
        /// <summary>
        /// Raw LocalProfile.setPassword value from Profile.con. It is only read by
        /// DecryptProfilePassword.
        /// </summary>
        public string EncryptedProfilePassword { get; private set; }
        /// <summary>
        /// Password typed but not yet saved. GetPassword returns it ahead of the cache file, and
        /// SavePassword and ResetTemporaryPasswords set it back to null.
        /// </summary>
        public string NewPassword;
        /// <summary>
        /// Set to true only by ImportAccounts, for folders created during this run.
        /// </summary>
        public bool IsNew { get; private set; }
        /// <summary>
        /// An account counts as online exactly when it has a non-empty GameSpy nick. Offline
        /// accounts get no password cache file, and SavePassword deletes one.
        /// </summary>
        public bool IsOnline { get { return !string.IsNullOrEmpty(GameSpyNick); } }

        /// <summary>
        /// Null until ReadAccounts runs, so OnPlay, ResetTemporaryPasswords and TryRestorePassword
        /// depend on it having been called.
        /// </summary>
        public static List<PlayerAccount> Accounts { get; private set; }
        public static string ProfilesRootPath { get; private set; }
        public static string DefaultsPath { get; private set; }
        /// <summary>
        /// Placeholder with no folder, nick or DirPath, created by Init and recognised by IsDummy.
        /// </summary>
        public static PlayerAccount DummyAccount { get; private set; }

        public static bool IsDummy(PlayerAccount account)
        {
            // A null account is treated the same as the placeholder.
            return account == null || account == DummyAccount;
        }

        /// <summary>
        /// Must run before ReadAccounts, since it creates the placeholder, the Profiles and Default
        /// folders and the AccountSources list that the other static methods read.
        /// </summary>
        public static void Init()
        {
            DummyAccount = new PlayerAccount();

            ProfilesRootPath = Path.Combine(PathHelper.FhAppDataPath, "Profiles");
            PathHelper.CreateDirectoryIfNotExists(ProfilesRootPath);
            DefaultsPath = Path.Combine(ProfilesRootPath, "Default");
            PathHelper.CreateDirectoryIfNotExists(DefaultsPath);

            // Only document subfolders that exist become sources. Their order decides which source
            // wins, both in the loop below and in ImportAccounts.
            AccountSources = new List<string>();
            foreach (string accDirName in new string[] { "Forgotten Hope 2", "Battlefield 2" })
            {
                string accDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), accDirName);
                if (Directory.Exists(accDir))
                {
                    AccountSources.Add(accDir);
                }
            }

            foreach (string accSrc in AccountSources)
            {
                // The loop stops at the first source that completes the set. "Forgotten Hope 2" is
                // checked before "Battlefield 2", so its files win, and the later source only
                // fills files still missing.
                if (CopyMissingFiles(accSrc, DefaultsPath, new string[] { "Audio.con", "General.con", "Video.con" }))
                {
                    break;
                }
            }

            // FH2 config didn't exist? Copy stock ones then
            CopyMissingFiles(Path.Combine(PathHelper.FhModDirPath, "Settings"), DefaultsPath,
                new string[] { "Controls.con", "ServerSettings.con" });

            // Default Profile.con
            string profileCon = Path.Combine(DefaultsPath, "Profile.con");
            // Profile.con is created only when absent, with empty name and nick fields and zero
            // counters. An existing file is never overwritten here.
            if (!File.Exists(profileCon))
            {
                ConFile con = new ConFile(profileCon, false);
                con.SetStrOption("LocalProfile.setName", "", true);
                con.SetStrOption("LocalProfile.setNick", "", true);
                con.SetStrOption("LocalProfile.setGamespyNick", "", true);
                con.SetIntOption("LocalProfile.setTotalPlayedTime", 0);
                con.SetIntOption("LocalProfile.setNumTimesLoggedIn", 0);
                con.Save();
            }
        }

        /// <summary>
        /// Loads every numbered profile folder, runs one-time repairs on first run, imports new
        /// accounts from the sources, then picks a default account and writes missing password
        /// caches. Accounts is rebuilt from scratch on each call.
        /// </summary>
        public static void ReadAccounts()
        {
            // Read once, so all first-run branches below see the same value.
            bool isFirstRun = Program.Settings.FirstRun;
            Accounts = new List<PlayerAccount>();

            // Read in what we already have
            foreach (string profileDir in Directory.GetDirectories(ProfilesRootPath))
            {
                // Non-numeric folders such as Default are skipped, because ReadAccount returns
                // null for them.
                PlayerAccount profile = ReadAccount(profileDir);
                if (profile != null)
                {
                    Accounts.Add(profile);
                }
            }

            if (isFirstRun)
            {
                // Restore settings from a previous version
                UpdateProfileServerName(DefaultsPath, "sv.serverName");
                // The Default folder stores the server name under sv.serverName, while profile
                // folders use GameServerSettings.setServerName, so the key is passed in.
                VerifyControls(DefaultsPath);

                foreach (PlayerAccount account in Accounts)
                {
                    UpdateProfileServerName(account.DirPath, "GameServerSettings.setServerName");
                    VerifyControls(account.DirPath);
                }

                // Global.con in the Profiles root may name a default user by folder Id.
                ConFile globalCon = new ConFile(Path.Combine(ProfilesRootPath, "Global.con"), false);
                string defaultProfileId = globalCon.GetStrOption("GlobalSettings.setDefaultUser", null);
                // The stored default user is adopted only when exactly one loaded account has that
                // folder Id.
                if (!string.IsNullOrEmpty(defaultProfileId) && Accounts.Where(a => a.Id == defaultProfileId).Count() == 1)
                {
                    Program.Settings.DefaultPlayerAccountId = defaultProfileId;
                }
            }

            // Shared across all sources so new folder numbers keep rising. ImportAccounts moves it
            // past folders that already exist.
            int profileIndex = 1;

            // Okay, then load whatever we find
            foreach (string accSrc in AccountSources)
            {
                // Runs on every call, not only the first run, so profiles added to a source later
                // are also imported.
                ImportAccounts(accSrc, ref profileIndex);
            }

            // Still no good profile?
            if (isFirstRun && string.IsNullOrEmpty(Program.Settings.DefaultPlayerAccountId))
            {
                // Fallback when no default was found: if exactly one account is online it becomes
                // the default. Zero or several online accounts leave the setting empty.
                var onlineProfiles = Accounts.Where(a => a.IsOnline);
                if (onlineProfiles.Count() == 1)
                {
                    Program.Settings.DefaultPlayerAccountId = onlineProfiles.First().Id;
                }
            }

            // Restore passwords
            var oldPasswordCache = Program.Settings.PlayerPasswords;
            // Only online accounts without cache.dat are touched. SavePassword then writes the
            // file, even as an empty line, so later runs skip that account.
            foreach (var account in Accounts)
            {
                if (account.IsOnline && !File.Exists(account.PasswordCachePath))
                {
                    // Password file didn't exist? Try to find passwords
                    string password = account.TryRestorePassword(oldPasswordCache);
                    // A null result still writes an empty cache line and removes the password from
                    // Profile.con.
                    account.SavePassword(password);
                }
            }
        }

        /// <summary>
        /// For each numbered profile folder in the source's Profiles directory, adds an account
        /// unless it is a duplicate. It gives the account a new four-digit folder, copies and
        /// cleans its .con files, converts the Default server settings into the profile's own
        /// format, and repairs its controls.
        /// </summary>
        private static void ImportAccounts(string fromDir, ref int profileIndex)
        {
            string profilesDir = Path.Combine(fromDir, "Profiles");
            if (!Directory.Exists(profilesDir))
            {
                return;
            }
            foreach (string oldDir in Directory.GetDirectories(profilesDir))
            {
                PlayerAccount acc = ReadAccount(oldDir);
                if (acc == null)
                {
                    continue;
                }

                // Online accounts are matched by GameSpy nick and offline ones by name. The check
                // covers every account known so far, including those imported earlier in this run,
                // so the first source that has an account wins.
                if (acc.IsOnline)
                {
                    if (Accounts.Where(existAcc => existAcc.IsOnline && StrUtils.Eq(existAcc.GameSpyNick, acc.GameSpyNick)).Count() > 0)
                    {
                        continue;
                    }
                }
                else
                {
                    if (Accounts.Where(existAcc => !existAcc.IsOnline && existAcc != DummyAccount
                        && StrUtils.Eq(existAcc.Name, acc.Name)).Count() > 0)
                    {
                        continue;
                    }
                }

                string tDir;
                // Finds the lowest free folder number from profileIndex on. For example, with 0001
                // and 0002 present and profileIndex 1, it creates 0003 and leaves profileIndex at
                // 3; the next account finds 0003 taken and moves to 0004.
                while (true)
                {
                    // Past 9999 the method returns. profileIndex stays above 9999, so calls for
                    // later sources also return at their first account that needs a folder.
                    if (profileIndex > 9999)
                    {
                        return;
                    }
                    tDir = Path.Combine(ProfilesRootPath, profileIndex.ToString("D4"));
                    if (!Directory.Exists(tDir))
                    {
                        Directory.CreateDirectory(tDir);
                        break;
                    }
                    ++profileIndex;
                }

                // Copy lost player data as far as possible
                CopyMissingFiles(oldDir, tDir, new string[] { "General.con", "Haptic.con", "Profile.con" });
                // General, haptic and profile files come from the old profile; audio, controls and
                // video come from Default. Files already in the new folder are kept.
                CopyMissingFiles(DefaultsPath, tDir, new string[] { "Audio.con", "Controls.con", "Video.con" });

                // Removes the play-time and login counters copied from the old profile.
                ConFile profileCon = new ConFile(Path.Combine(tDir, "Profile.con"), true);
                profileCon.DeleteOptionLines("LocalProfile.setTotalPlayedTime");
                profileCon.DeleteOptionLines("LocalProfile.setNumTimesLoggedIn");
                profileCon.Save();

                ConFile generalCon = new ConFile(Path.Combine(tDir, "General.con"), true);
                // Drops favourite servers, the BFTV save folder and the last awards check date
                // carried over in General.con.
                generalCon.DeleteOptionLines("GeneralSettings.addFavouriteServer");
                generalCon.DeleteOptionLines("GeneralSettings.setBFTVSaveDirectory");
                generalCon.DeleteOptionLines("GeneralSettings.setLastAwardsCheckDate");

                // Minimize epilesy factor in FH2 :)
                generalCon.SetIntOption("GeneralSettings.setToggleFilters", 0);

                generalCon.Save();

                // Convert server settings
                ConFile profileServerSettingsCon = new ConFile(Path.Combine(tDir, "ServerSettings.con"), false);

                // Ignore out-dated Fh1 support file and fall back to new one directly
                string srcSettingsPath = Path.Combine(DefaultsPath, "ServerSettings.con");
                // Default normally has this file because Init copies it, so the mod's Settings
                // copy is only a fallback.
                if (!File.Exists(srcSettingsPath))
                {
                    // Should NOT happen in usual cases
                    srcSettingsPath = Path.Combine(PathHelper.FhModDirPath, @"Settings\ServerSettings.con");
                }

                ConFile serverSettingsCon = new ConFile(srcSettingsPath, false);

                string serverName = serverSettingsCon.GetStrOption("sv.serverName", null);
                // An empty or stock name is replaced before it is written into the new profile.
                if (IsUglyServerName(serverName))
                {
                    serverName = GOOD_SERVER_NAME;
                }
                profileServerSettingsCon.SetStrOption("GameServerSettings.setServerName", serverName, true);
                // The server password is always written as empty rather than copied.
                profileServerSettingsCon.SetStrOption("GameServerSettings.setPassword", "", true);

                // Each call reads the sv.* value and writes it under the profile key, passing the
                // last argument to GetIntOption as its default. For example, a missing
                // sv.maxPlayers is meant to give setMaxPlayers 64.
                CopyIntConOption(serverSettingsCon, "sv.internet",
                    profileServerSettingsCon, "GameServerSettings.setInternet", 0);
                CopyIntConOption(serverSettingsCon, "sv.maxPlayers",
                    profileServerSettingsCon, "GameServerSettings.setMaxPlayers", 64);
                CopyIntConOption(serverSettingsCon, "sv.spawnTime",
                    profileServerSettingsCon, "GameServerSettings.setSpawnTime", 15);
                CopyIntConOption(serverSettingsCon, "sv.manDownTime",
                    profileServerSettingsCon, "GameServerSettings.setManDownTime", 1);
                CopyIntConOption(serverSettingsCon, "sv.ticketRatio",
                    profileServerSettingsCon, "GameServerSettings.setTicketRatio", 200);
                CopyIntConOption(serverSettingsCon, "sv.roundsPerMap",
                    profileServerSettingsCon, "GameServerSettings.setRoundsPerMap", 3);

                CopyIntConOption(serverSettingsCon, "sv.timeLimit",
                    profileServerSettingsCon, "GameServerSettings.setTimeLimit", 0);
                CopyIntConOption(serverSettingsCon, "sv.scoreLimit",
                    profileServerSettingsCon, "GameServerSettings.setScoreLimit", 0);

                CopyIntConOption(serverSettingsCon, "sv.soldierFriendlyFire",
                    profileServerSettingsCon, "GameServerSettings.setSoldierFF", 100);
                CopyIntConOption(serverSettingsCon, "sv.vehicleFriendlyFire",
                    profileServerSettingsCon, "GameServerSettings.setVehicleFF", 100);
                CopyIntConOption(serverSettingsCon, "sv.soldierSplashFriendlyFire",
                    profileServerSettingsCon, "GameServerSettings.setSoldierSplashFF", 100);
                CopyIntConOption(serverSettingsCon, "sv.vehicleSplashFriendlyFire",
                    profileServerSettingsCon, "GameServerSettings.setVehicleSplashFF", 100);
                CopyIntConOption(serverSettingsCon, "sv.tkPunishEnabled",
                    profileServerSettingsCon, "GameServerSettings.setPunishTeamKills", 1);
                CopyIntConOption(serverSettingsCon, "sv.votingEnabled",
                    profileServerSettingsCon, "GameServerSettings.setVotingEnabled", 1);
                CopyIntConOption(serverSettingsCon, "sv.voteTime",
                    profileServerSettingsCon, "GameServerSettings.setVoteTime", 90);
                CopyIntConOption(serverSettingsCon, "sv.minPlayersForVoting",
                    profileServerSettingsCon, "GameServerSettings.setMinPlayersForVoting", 2);
                CopyIntConOption(serverSettingsCon, "sv.teamVoteOnly",
                    profileServerSettingsCon, "GameServerSettings.setTeamVoteOnly", 1);
                CopyIntConOption(serverSettingsCon, "sv.voipEnabled",
                    profileServerSettingsCon, "GameServerSettings.setVoipEnabled", 1);
                CopyIntConOption(serverSettingsCon, "sv.voipQuality",
                    profileServerSettingsCon, "GameServerSettings.setVoipQuality", 3);
                CopyIntConOption(serverSettingsCon, "sv.voipServerRemote",
                    profileServerSettingsCon, "GameServerSettings.setVoipServerRemote", 0);
                CopyStrConOption(serverSettingsCon, "sv.voipServerRemoteIP",
                    profileServerSettingsCon, "GameServerSettings.setVoipServerRemoteIP", "");
                CopyIntConOption(serverSettingsCon, "sv.voipServerPort",
                    profileServerSettingsCon, "GameServerSettings.setVoipServerPort", 55125);
                CopyIntConOption(serverSettingsCon, "sv.voipBFClientPort",
                    profileServerSettingsCon, "GameServerSettings.setVoipBFClientPort", 55123);
                CopyIntConOption(serverSettingsCon, "sv.voipBFServerPort",
                    profileServerSettingsCon, "GameServerSettings.setVoipBFServerPort", 55124);
                CopyStrConOption(serverSettingsCon, "sv.voipSharedPassword",
                    profileServerSettingsCon, "GameServerSettings.setVoipSharedPassword", "");
                CopyIntConOption(serverSettingsCon, "sv.autoRecord",
                    profileServerSettingsCon, "GameServerSettings.setAutoRecord", 0);
                CopyIntConOption(serverSettingsCon, "sv.punkBuster",
                    profileServerSettingsCon, "GameServerSettings.setSvPunkBuster", 0);
                CopyIntConOption(serverSettingsCon, "sv.teamRatioPercent",
                    profileServerSettingsCon, "GameServerSettings.setTeamRatio", 100);
                CopyIntConOption(serverSettingsCon, "sv.autoBalanceTeam",
                    profileServerSettingsCon, "GameServerSettings.setAutoBalanceTeam", 1);
                CopyIntConOption(serverSettingsCon, "sv.friendlyFireWithMines",
                    profileServerSettingsCon, "GameServerSettings.setFriendlyFireWithMines", 1);
                CopyIntConOption(serverSettingsCon, "sv.coopBotRatio",
                    profileServerSettingsCon, "GameServerSettings.setCoopBotRatio", 50);
                CopyIntConOption(serverSettingsCon, "sv.coopBotCount",
                    profileServerSettingsCon, "GameServerSettings.setCoopBotCount", 48);
                CopyIntConOption(serverSettingsCon, "sv.coopBotDifficulty",
                    profileServerSettingsCon, "GameServerSettings.setCoopBotDifficulty", 70);
                // setNoVehicles has no sv.* source here and is always written as 0.
                profileServerSettingsCon.SetIntOption("GameServerSettings.setNoVehicles", 0);
                profileServerSettingsCon.Save();

                // Runs the same controls check as the first-run path, so an imported folder may
                // end up with the stock Controls.con.
                VerifyControls(tDir);

                // The account keeps the name, nick and password read from the old folder, but its
                // DirPath and Id now point at the new one.
                acc.SetDirPath(tDir);
                acc.IsNew = true;
                Accounts.Add(acc);
            }
        }

        #region Read/Write profiles

        /// <summary>
        /// Depends on DirPath, so it only gives a real path for accounts read from a folder.
        /// </summary>
        public string GetFilePath(string fileName)
        {
            return Path.Combine(DirPath, fileName);
        }

        /// <summary>
        /// Used only for the placeholder. DirPath and GameSpyNick stay null, so it counts as
        /// offline.
        /// </summary>
        private PlayerAccount()
        {
            Name = "<None>";
            Id = "*";
        }

        /// <summary>
        /// Name is trimmed here. ReadAccount already trims the nick and email but passes the
        /// password unchanged.
        /// </summary>
        private PlayerAccount(string name, string dirPath, string gameSpyNick, string email, string encryptedProfilePassword)
        {
            Name = name.Trim();
            GameSpyNick = gameSpyNick;
            Email = email;
            EncryptedProfilePassword = encryptedProfilePassword;
            SetDirPath(dirPath);
        }

        /// <summary>
        /// Computed on the first call and cached in StringRepr. The placeholder gets a fixed label,
        /// online accounts show only their nick, and offline ones show their name with an [Offline]
        /// tag.
        /// </summary>
        public override string ToString()
        {
            if (StringRepr == null)
            {
                if (IsDummy(this))
                {
                    StringRepr = "<None / Manage accounts>";
                }
                else if (IsOnline)
                {
                    StringRepr = GameSpyNick;
                }
                else
                {
                    StringRepr = Name + " [Offline]";
                }
            }
            return StringRepr;
        }

        /// <summary>
        /// Id is the last path segment, so a folder ending in Profiles\0003 gives "0003". This is
        /// the value that DefaultPlayerAccountId stores.
        /// </summary>
        private void SetDirPath(string dirPath)
        {
            DirPath = dirPath;
            Id = Path.GetFileName(DirPath);
        }

        #endregion

        #region Restore lost accounts

        /// <summary>
        /// Played VO help lines of this account, set by OnPlay only when in-game help is on.
        /// </summary>
        private List<string> HelpStrings;

        /// <summary>
        /// Existing document folders found by Init, in priority order. TryRestorePassword scans
        /// them again.
        /// </summary>
        private static List<string> AccountSources;

        private bool IgnoreLeaningUnbound { get; set; }

        /// <summary>
        /// Counts as ugly whatever StrUtils.IsEmpty rejects, and the exact stock text "Default
        /// Server Name".
        /// </summary>
        private static bool IsUglyServerName(string serverName)
        {
            return StrUtils.IsEmpty(serverName) || serverName == "Default Server Name";
        }

        /// <summary>
        /// Replaces an ugly server name under the given key in the folder's ServerSettings.con.
        /// </summary>
        private static void UpdateProfileServerName(string profileDirPath, string conOp)
        {
            string profileConPath = Path.Combine(profileDirPath, "ServerSettings.con");
            if (!File.Exists(profileConPath))
            {
                // May happen
                return;
            }
            // The file is saved only when the name is replaced. Otherwise it is left as it was.
            ConFile serverSettingsCon = new ConFile(profileConPath, true);
            if (IsUglyServerName(serverSettingsCon.GetStrOption(conOp, null)))
            {
                serverSettingsCon.SetStrOption(conOp, GOOD_SERVER_NAME, true);
                serverSettingsCon.Save();
            }
        }

        /// <summary>
        /// Reads under one key and writes under another. The default applies to the read, not to
        /// the write.
        /// </summary>
        private static void CopyIntConOption(ConFile srcCon, string srcOp, ConFile dstCon, string dstOp, int defaultValue)
        {
            int value = srcCon.GetIntOption(srcOp, defaultValue);
            dstCon.SetIntOption(dstOp, value);
        }

        private static void CopyStrConOption(ConFile srcCon, string srcOp, ConFile dstCon, string dstOp, string defaultValue)
        {
            string value = srcCon.GetStrOption(srcOp, defaultValue);
            dstCon.SetStrOption(dstOp, value, true);
        }

        /// <summary>
        /// Prefix removed from profile passwords before decryption.
        /// </summary>
        private const string PasswordHeader = "51:b:";

        #endregion

        #region Password save/load

        private string _PasswordCachePath;

        /// <summary>
        /// Built lazily from DirPath, so it depends on the folder being set before first use.
        /// </summary>
        private string PasswordCachePath
        {
            get
            {
                return _PasswordCachePath ?? (_PasswordCachePath = GetFilePath("cache.dat"));
            }
        }

        /// <summary>
        /// For an online account, writes the encrypted password, or an empty line when none is
        /// given, as the single line of cache.dat. For an offline account it deletes that file
        /// instead.
        /// </summary>
        public void SavePassword(string password)
        {
            string pwCachePath = PasswordCachePath;
            if (!IsOnline)
            {
                // Manually clear account password
                PathHelper.DeleteFile(pwCachePath);
            }
            else
            {
                string encPw;
                if (string.IsNullOrEmpty(password))
                {
                    encPw = "";
                }
                else
                {
                    // The key is the lowercased nick, so GetPassword must lowercase it the same
                    // way to decrypt.
                    encPw = StrUtils.EncryptUserPassword(GameSpyNick.ToLower(), password);
                }
                // Cleared first so that overwriting an existing read-only cache does not fail.
                PathHelper.RemoveFileReadOnlyFlag(pwCachePath);
                using (StreamWriter sw = new StreamWriter(pwCachePath, false, StrUtils.GetDefaultFileEncoding()))
                {
                    sw.WriteLine(encPw);
                    sw.Close();
                }
            }
            // In both branches the typed password is dropped and any password line in Profile.con
            // is removed, leaving cache.dat as the only store.
            NewPassword = null;
            ConFile profileCon = new ConFile(GetFilePath("Profile.con"), false);
            profileCon.DeleteOptionLines("LocalProfile.setPassword");
            profileCon.Save();
        }

        /// <summary>
        /// Order: null for offline accounts, then the unsaved typed password, then the decrypted
        /// first line of cache.dat. A missing file or empty line gives null.
        /// </summary>
        public string GetPassword()
        {
            if (!IsOnline)
            {
                return null;
            }
            if (NewPassword != null)
            {
                return NewPassword;
            }
            string filePath = PasswordCachePath;
            if (!File.Exists(filePath))
            {
                return null;
            }
            using (StreamReader sr = new StreamReader(filePath, StrUtils.GetDefaultFileEncoding()))
            {
                string encPw = sr.ReadLine();
                if (!string.IsNullOrEmpty(encPw))
                {
                    return StrUtils.DecryptUserPassword(GameSpyNick.ToLower(), encPw);
                }
            }
            return null;
        }

        /// <summary>
        /// Tries in turn: the old launcher password list, this account's own Profile.con, other
        /// loaded accounts with the same nick, and finally the raw source profiles. The first
        /// non-empty result is returned, otherwise null.
        /// </summary>
        private string TryRestorePassword(StringCollection oldPasswordCache)
        {
            string password;

            // Try settings imported from FH2-installer
            if (oldPasswordCache != null)
            {
                // The old list is flat pairs of name and encrypted password, so the step is 2:
                // [name1, pw1, name2, pw2] checks indexes 0 and 2.
                for (int i = 0; i < oldPasswordCache.Count; i += 2)
                {
                    if (oldPasswordCache[i] == Name)
                    {
                        // Pairs are matched by profile name, and here the name is also the
                        // decryption key, unlike the nick used for cache.dat.
                        password = StrUtils.DecryptUserPassword(Name, oldPasswordCache[i + 1]);
                        if (string.IsNullOrEmpty(password))
                        {
                            // A match that decrypts to nothing ends this search and moves on to
                            // Profile.con.
                            break;
                        }
                        return password;
                    }
                }
            }

            // Try password from Profile.con
            password = DecryptProfilePassword();
            if (!string.IsNullOrEmpty(password))
            {
                return password;
            }

            // Look wether we already have the same account from e.g. FH
            foreach (PlayerAccount acc in Accounts.Where(a =>
                a.IsOnline && a != this && StrUtils.Eq(GameSpyNick, a.GameSpyNick)))
            {
                if (File.Exists(acc.PasswordCachePath))
                {
                    password = acc.GetPassword();
                }
                else
                {
                    password = acc.DecryptProfilePassword();
                }
                if (!string.IsNullOrEmpty(password))
                {
                    return password;
                }
            }

            // Check other sources as well
            foreach (string accSrc in AccountSources)
            {
                string profilesDir = Path.Combine(accSrc, "Profiles");
                if (!Directory.Exists(profilesDir))
                {
                    continue;
                }
                foreach (string oldDir in Directory.GetDirectories(profilesDir))
                {
                    PlayerAccount acc = ReadAccount(oldDir);
                    if (acc != null && acc.IsOnline && StrUtils.Eq(GameSpyNick, acc.GameSpyNick))
                    {
                        password = acc.DecryptProfilePassword();
                        if (!string.IsNullOrEmpty(password))
                        {
                            return password;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Decrypts the Profile.con password with Crypt, returning null when none is stored.
        /// </summary>
        private string DecryptProfilePassword()
        {
            if (string.IsNullOrEmpty(EncryptedProfilePassword))
            {
                return null;
            }
            string encryptedPassword;
            // Both recognised prefixes are removed by cutting PasswordHeader.Length characters.
            // Any other value is decrypted whole.
            if (EncryptedProfilePassword.StartsWith(PasswordHeader, StringComparison.OrdinalIgnoreCase)
                || EncryptedProfilePassword.StartsWith("x9392", StringComparison.OrdinalIgnoreCase))
            {
                encryptedPassword = EncryptedProfilePassword.Substring(PasswordHeader.Length);
            }
            else
            {
                encryptedPassword = EncryptedProfilePassword;
            }
            try
            {
                return Crypt.Decrypt(encryptedPassword);
            }
            catch
            {
                return null;
            }
        }

        #endregion

        #region Static

        /// <summary>
        /// Returns null unless the folder name is all digits, Profile.con exists and its name is
        /// not empty. Nick and email default to empty strings, and the password may be null.
        /// </summary>
        private static PlayerAccount ReadAccount(string dir)
        {
            if (!StrUtils.IsDigitsOnly(Path.GetFileName(dir)))
            {
                return null;
            }

            string profileConPath = Path.Combine(dir, "Profile.con");
            if (!File.Exists(profileConPath))
            {
                // Invalid directory
                return null;
            }

            ConFile profileCon = new ConFile(profileConPath, true);
            string name = profileCon.GetStrOption("LocalProfile.setName", null);
            if (StrUtils.IsEmpty(name))
            {
                // Invalid profile, nothing good here
                return null;
            }

            string singleGsn = profileCon.GetStrOption("LocalProfile.setGamespyNick", "").Trim();
            string singleEmail = profileCon.GetStrOption("LocalProfile.setEmail", "").Trim();
            string profilePswd = profileCon.GetStrOption("LocalProfile.setPassword", null);
            return new PlayerAccount(name, dir, singleGsn, singleEmail, profilePswd);
        }

        /// <summary>
        /// Copies each named file from source to destination only when it is missing at the
        /// destination. Returns true only when every name is present at the destination afterwards,
        /// and false when the source folder is missing.
        /// </summary>
        private static bool CopyMissingFiles(string srcDirPath, string dstDirPath, params string[] fileNames)
        {
            if (!Directory.Exists(srcDirPath))
            {
                return false;
            }
            int remainingFiles = fileNames.Length;
            foreach (string fileName in fileNames)
            {
                string dstFile = Path.Combine(dstDirPath, fileName);
                if (File.Exists(dstFile))
                {
                    --remainingFiles;
                    continue;
                }
                string srcFile = Path.Combine(srcDirPath, fileName);
                if (File.Exists(srcFile))
                {
                    PathHelper.CopyFile(srcFile, dstFile);
                    --remainingFiles;
                }
            }
            // Example: for three names, with Audio already present, General copied and Video
            // absent from both folders, remainingFiles ends at 1 and the result is false.
            return remainingFiles <= 0;
        }

        #endregion

        #region Controls

        /// <summary>
        /// Fix for a few broken Control.con files where C_Pitch and C_Roll were not set as wanted.
        /// We fix this by simply restoring original Controls.con.
        /// </summary>
        private static bool ControlsNeedReset(ConFile controlsCon)
        {
            // The flags are not cleared when a new control map starts, so pitch and roll may be
            // found in different LandPlayerInputControlMap sections.
            bool seenLinePitch = false;
            bool seenLineRoll = false;
            // Mapping lines count only after a LandPlayerInputControlMap create. Any other create
            // switches counting off.
            bool allowFix = false;
            foreach (ConLine line in controlsCon.Lines)
            {
                if (line.IsType(ConLineType.OtherCode))
                {
                    if (line.WordIs(0, "ControlMap.create"))
                    {
                        if (line.WordCount >= 2 && line.WordIs(1, "LandPlayerInputControlMap"))
                        {
                            allowFix = true;
                        }
                        else
                        {
                            allowFix = false;
                        }
                    }
                    else if (allowFix && line.WordIs(0, "ControlMap.addAxisToAxisMapping",
                        "ControlMap.addKeysToAxisMapping") && line.WordCount >= 2)
                    {
                        if (line.WordIs(1, "c_PIPitch"))
                        {
                            // As soon as both axes have been seen, in either order, the file is
                            // kept.
                            if (seenLineRoll)
                            {
                                // OK
                                return false;
                            }
                            seenLinePitch = true;
                        }
                        else if (line.WordIs(1, "c_PIRoll"))
                        {
                            if (seenLinePitch)
                            {
                                // OK
                                return false;
                            }
                            seenLineRoll = true;
                        }
                    }
                }
            }
            // Reached when either mapping is missing, including for a file with no lines, so the
            // caller replaces the file.
            return true;
        }

        /// <summary>
        /// True when c_PIRoll has an axis or key mapping inside InfantryPlayerInputControlMap. The
        /// same line in any other map is ignored.
        /// </summary>
        public bool HasLeaningAssigned()
        {
            ConFile controlsCon = new ConFile(Path.Combine(DirPath, "Controls.con"), false);
            bool inInfantryControlMap = false;
            foreach (ConLine line in controlsCon.Lines)
            {
                if (line.IsType(ConLineType.OtherCode))
                {
                    if (line.WordIs(0, "ControlMap.create"))
                    {
                        if (line.WordCount >= 2 && line.WordIs(1, "InfantryPlayerInputControlMap"))
                        {
                            inInfantryControlMap = true;
                        }
                        else
                        {
                            inInfantryControlMap = false;
                        }
                    }
                    else if (inInfantryControlMap && line.WordIs(0, "ControlMap.addAxisToAxisMapping",
                        "ControlMap.addKeysToAxisMapping") && line.WordCount >= 2
                        && line.WordIs(1, "c_PIRoll"))
                    {
                        // Should ONLY be assigned in this control map
                        return true;
                    }
                }
            }
            return false;
        }

        public void ResetControlsToDefault()
        {
            string conPath = Path.Combine(DirPath, "Controls.con");
            ResetControlsToDefault(conPath);
        }

        private static void ResetControlsToDefault(string conPath)
        {
            // If the stock file is missing, nothing is copied and the existing file stays as it
            // is.
            string srcCon = PathHelper.Combine(PathHelper.FhModDirPath, "Settings", "Controls.con");
            if (File.Exists(srcCon))
            {
                PathHelper.CopyFile(srcCon, conPath);
            }
        }

        /// <summary>
        /// Replaces the folder's Controls.con with the stock copy when ControlsNeedReset says so,
        /// then strips c_GI3dMap key-trigger lines and saves.
        /// </summary>
        private static void VerifyControls(string conDirPath)
        {
            string conPath = Path.Combine(conDirPath, "Controls.con");
            var controlCon = new ConFile(conPath, false);
            if (ControlsNeedReset(controlCon))
            {
                ResetControlsToDefault(conPath);
                // Reloaded after the copy so that the cleanup below works on the stock content.
                controlCon = new ConFile(conPath, true);
            }

            // There was some code uncompleted in 3D Map page, force removing it
            foreach (ConLine line in controlCon.Lines.Where(line => line.IsType(ConLineType.OtherCode)
                && line.WordIs(0, "ControlMap.addKeyToTriggerMapping") && line.WordCount > 2
                && line.WordIs(1, "c_GI3dMap")))
            {
                // Removes key-trigger lines for c_GI3dMap that have more than two words.
                controlCon.DeleteLine(line);
            }

            // Saved even when nothing changed.
            controlCon.Save();
        }
        #endregion

        #region Extern callbacks

        /// <summary>
        /// Run before launching the game. It removes server history, turns filter toggling off and,
        /// when in-game help is on, gives every account the played VO help lines of all accounts.
        /// </summary>
        public static void OnPlay()
        {
            bool supHelp = Gameplay.ShowIngameHelp;

            // Union of all accounts' played help lines with duplicates removed, collected in a
            // first pass so the second pass can fill the gaps in each account.
            List<string> allHelpStrings = new List<string>();
            if (supHelp)
            {
                foreach (PlayerAccount account in PlayerAccount.Accounts)
                {
                    List<string> accHelpStrings = new List<string>();
                    ConFile general = new ConFile(account.GetFilePath("General.con"), false);
                    foreach (ConLine conLine in general.GetOptionLines("GeneralSettings.setPlayedVOHelp"))
                    {
                        // The second word of the line is the help command.
                        string helpCmd = conLine[1];
                        // Individual
                        accHelpStrings.Add(helpCmd);
                        // Global
                        if (!allHelpStrings.Contains(helpCmd))
                        {
                            allHelpStrings.Add(helpCmd);
                        }
                    }
                    // Kept on the account so the second loop can tell which lines it already has.
                    account.HelpStrings = accHelpStrings;
                }
            }

            foreach (PlayerAccount account in PlayerAccount.Accounts)
            {
                ConFile general = new ConFile(account.GetFilePath("General.con"), false);
                // Because this seems to crash sometimes
                general.DeleteOptionLines("GeneralSettings.addServerHistory");

                // We REALLY HATE this option, I feel sorry that it was implemented at first place
                general.SetIntOption("GeneralSettings.setToggleFilters", 0);

                // For example, if account A has h1 and account B has h2, A gains h2 and B gains
                // h1.
                if (supHelp)
                {
                    // Whatever's in this array and is not in this account yet
                    foreach (string helpCmd in allHelpStrings.Except(account.HelpStrings))
                    {
                        // Fix VO help
                        general.InsertLine("GeneralSettings.setPlayedVOHelp \"{0}\"", helpCmd);
                    }
                }
                // Each account's General.con is saved on every launch, with or without help.
                general.Save();
            }
        }

        /// <summary>
        /// Drops unsaved typed passwords, so GetPassword falls back to cache.dat.
        /// </summary>
        public static void ResetTemporaryPasswords()
        {
            foreach (var acc in PlayerAccount.Accounts)
            {
                acc.NewPassword = null;
            }
        }

        #endregion
    }
}

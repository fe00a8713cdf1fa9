/*
 * Loads the application's settings from the current user's registry under a fixed base path and
 * writes them back. The bool constructor opens or creates the base key through InitCommon and then
 * calls RetrieveSettings. RetrieveSettings reads scalar values from the base key, then reads each
 * list-like section from its own subkey: status items, calendar folders, schedules, accounts,
 * autoresponse and autoforward, followed by the provider lists. CommitSettings follows the same
 * order. For each list, ShallCommit decides whether its subkeys are deleted and recreated one per
 * item. Loading mostly goes through InitValue. Mail passwords pass through per-user DPAPI
 * encryption. The shared reg handle stays open until Dispose.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using Microsoft.Win32;
using Logging = FendeLio.Logging;
using Statuses = FendeLio.Statuses;
using Schedules = FendeLio.Schedules;
using Messages = FendeLio.Messages;
using PM = FendeLio.PagerMobile;
using Contacts = FendeLio.Contacts;

namespace FendeLio.Settings
{

    public class RegSettingStore : SettingStore
    {

    #region Consts

        /// <summary>
        /// Relative to BaseKey (the current user hive), every section path below is a subkey of
        /// this key.
        /// </summary>
        public const string BasePath = @"Software\braveBex\EmailResponder\Settings";
        private const string StatusesPath = @"Statuses";
        private const string PATH_SCHEDULES = @"Schedules";
        private const string AccountsPath = @"Accounts";
        private const string AutoresponsePath = @"Autoresponse";
        private const string AutofwdPath = @"Autoforward";

    #endregion

    #region Attributes

        /// <summary>The base registry key for Outlook Email Responder</summary>
        public static readonly RegistryKey BaseKey = Registry.CurrentUser;

        /// <summary>
        /// An Registry4Settings instance to be used to manipulate ER settings.<br />
        /// Either an existing ER key can be opened or a new can be created
        /// </summary>
        private Registry4Settings   reg;
        
        /// <summary>
        /// Created lazily by the first InitCommon and shared by all instances, since it is static.
        /// </summary>
        private static Logging.ERLogger log = null;

    #endregion

    #region CONSTRUCTORS

        /// <summary>Constructor of registry settings storage</summary>
        /// <param name="createIfNotExists">Create the key if it doesn't exist in the registry?</param>
        /// <exception cref="NoSettingStoreException">The ER registry key in the
        /// registry was missing and it couldn't be created</exception>
        public RegSettingStore(bool createIfNotExists)
        {
            // The key must be open before RetrieveSettings, because every Retrieve* method reads
            // through reg.CurrentKey.
            InitCommon(createIfNotExists);
            RetrieveSettings();
        }

        /// <summary>
        /// Constructor of registry settings storage which will be based only on
        /// builtin default settings (so the storage can be populated easily by
        /// calling <see cref="SettingStore.CommitSettings" />)
        /// </summary>
        public RegSettingStore(object[] stor) : base(stor)
        {
            // Only opens or creates the key and does not read it, so the values handed to the base
            // constructor are kept and can be written by CommitSettings.
            InitCommon(true);
        }

        /// <summary>
        /// Copy constructor of registry settings storage which will be used to
        /// setup this object from another SettingStore object and <b>to write
        /// these values to the registry</b>. Therefore, the data are passed "as
        /// is"  (doesn't matter if some of setting objects are NULL - it's
        /// fine).
        /// </summary>
        /// <remarks>The main purpose for this is the default import of
        /// settings</remarks>
        public RegSettingStore(SettingStore from) : base(from)
        {
            // As with the array constructor, nothing is read from the registry here. This keeps
            // the copied values intact so they overwrite what is stored.
            InitCommon(true);
        }

        /// <summary>Default constructor</summary>
        /// <seealso cref="RegSettingStore(bool)" />
        public RegSettingStore() : this(true)
        {
        }

    #endregion

    #region Init & retrieve

        /// <summary>
        /// Runs from every constructor, so reg is set before any read or write. When
        /// createIfNotExists is false and the key is absent, the caller gets a
        /// NoSettingStoreException instead of a store with no key.
        /// </summary>
        private void InitCommon(bool createIfNotExists)
        {
            if (log == null) {
                log = new Logging.ERLogger(typeof(RegSettingStore));
            }
            try {
                reg = new Registry4Settings(BaseKey, BasePath, false, createIfNotExists);
            } catch (InvalidRegKeyException) {
                // InvalidRegKeyException is translated here, so callers of the constructors only
                // deal with the store-level exception type.
                throw new NoSettingStoreException();
            }
        }

        /// <summary>
        /// Reads the status names from the Statuses key and builds one StatusItem per subkey.
        /// StatusItems is set only when the whole loop completes. A missing key, an empty key, or
        /// any exception leaves StatusItems as it was.
        /// </summary>
        private void RetrieveStatusItems()
        {
            RegistryFrontend regStat, regItem = null;
            IList<Statuses.StatusItem> items = new List<Statuses.StatusItem>(20);
            string[] names;
            int itemCount = 0;

            items.Clear();
            try {
                regStat = new RegistryFrontend(reg.CurrentKey, StatusesPath, false, false);
            } catch (InvalidRegKeyException) {
                // With no Statuses key, neither the status names nor the items are touched, so
                // they keep their defaults or earlier values.
                return;
            }
            try {

                //read main variables
                ActiveStatusName.InitValue(regStat.GetString("ActiveStatusName"));
                DisabledStatusName.InitValue(regStat.GetString("DisabledStatusName"));
                LastUsrStatusName.InitValue(regStat.GetString("LastUsrStatusName"));
                LastUnscheduledStatus.InitValue(regStat.GetString("LastUnscheduledStatusName"));

                //retrieve status items from the registry
                names = regStat.Subkeys;
                if (names == null || names.Length == 0) {
                    // The four status names read above are kept even when there are no item
                    // subkeys. StatusItems is not reinitialised in that case.
                    return;
                }
                // One frontend object is reused for all subkeys. ChangePath repoints it at each
                // item in turn, and the finally block closes it once.
                regItem = new RegistryFrontend(false, false);
                foreach (string name in names) {
                    regItem.ChangePath(regStat.CurrentKey, name);
                    // When the Name value is absent, the subkey name itself is used, so a key
                    // written by CommitStatusItems yields the same name either way.
                    items.Add(
                        new Statuses.StatusItem(
                            regItem.GetString("Name") ?? name, // Mono lower-cases key names
                            regItem.GetString("Caption"),
                            regItem.GetBool("Enabled"),
                            regItem.GetBool("Forward"),
                            regItem.GetBool("Reply")
                        )
                    );
                    itemCount++;
                }
                // Reached only after every subkey has been read, so StatusItems is never set to a
                // partially filled list.
                StatusItems.InitValue(items);

            } catch {
                // The exception is not rethrown, so a broken status section does not stop the
                // remaining sections in RetrieveSettings from loading.
                items.Clear();
            } finally {
                if (regItem != null)  regItem.Close();
                regStat.Close();
            }
        }

        /// <summary>
        /// Writes StatusItems as one subkey per item, named after item.Name, plus the four status
        /// names as values of the Statuses key. The key is created if it is missing.
        /// </summary>
        private void CommitStatusItems()
        {
            Registry4Settings regStat = null;
            RegistryFrontend regT = null;
            ICollection<Statuses.StatusItem> items = StatusItems.Value;

            try {

                //create items subkey
                regStat = new Registry4Settings(reg.CurrentKey, StatusesPath, false, true);

                //BasedOn and probably delete and create subtree
                regStat.BasedOn(reg);
                // The subtree is rewritten only when ShallCommit allows it. Deleting all subkeys
                // first ensures that items removed from the list do not survive in the registry.
                if (regStat.ShallCommit(StatusItems)) {
                    regStat.DeleteAllSubkeys();
                    if (items != null && items.Count > 0) {
                        regT = new RegistryFrontend(false, true);
                        foreach (Statuses.StatusItem item in items) {
                            // The subkey path is item.Name, so two items with the same name, for
                            // example two named Away, end up in one subkey, and the later one's
                            // values win.
                            regT.ChangePath(regStat.CurrentKey, item.Name);
                            regT.SetString("Name", item.Name);
                            regT.SetString("Caption", item.Caption);
                            regT.SetBool("Enabled", item.Enabled);
                            regT.SetBool("Forward", item.Forward);
                            regT.SetBool("Reply", item.Reply);
                        }
                    } else {
                        // The warning is logged after the old subkeys have already been deleted,
                        // so an empty list leaves the Statuses key with no item subkeys.
                        log.Warn("No status items to save");
                    }
                }

                //save main settings
                regStat.Postprocessing(StatusItems);
                regStat.CommitSetting("ActiveStatusName", ActiveStatusName);
                regStat.CommitSetting("DisabledStatusName", DisabledStatusName);
                regStat.CommitSetting("LastUsrStatusName", LastUsrStatusName);
                regStat.CommitSetting(
                    "LastUnscheduledStatusName", LastUnscheduledStatus
                );

            } finally {
                if (regT != null)    regT.Close();
                if (regStat != null) regStat.Close();
            }
        }

        /// <summary>
        /// Rebuilds Accounts in place from the Accounts subkeys. Each subkey name becomes the
        /// account's constructor argument. The list is cleared first, so a missing or empty key
        /// leaves it empty rather than stale.
        /// </summary>
        private void RetrieveAccounts()
        {
            RegistryFrontend regAccs, regAcc = null;
            IList<FendeLio.Accounts.Account> accounts = Accounts;
            string[] names;
            int accCount = 0;

            accounts.Clear();
            try {
                regAccs = new RegistryFrontend(reg.CurrentKey, AccountsPath, false, false);
            } catch (InvalidRegKeyException) {
                return;
            }
            try {

                //retrieve accounts from the registry
                names = regAccs.Subkeys;

                if (names == null || names.Length == 0) {
                    return;
                }
                regAcc = new RegistryFrontend(false, false);
                FendeLio.Accounts.Account acc;
                foreach (string name in names) {
                    regAcc.ChangePath(regAccs.CurrentKey, name);
                    acc = new FendeLio.Accounts.Account(name);
                    acc.StartPropertyInit();
                    acc.Email = regAcc.GetString("Email");
                    // Each SetIfNonNull call passes an index defined by Account together with a
                    // value that may be absent, so a missing registry value leaves that account
                    // property untouched.
                    acc.SetIfNonNull(12, regAcc.GetBool("Enabled"));
                    acc.SetIfNonNull(14, regAcc.GetBool("AutoresponseEnabled"));
                    acc.SetIfNonNull(
                        13,
                        typeof(FendeLio.Accounts.ERAccountType), regAcc.GetInt("AccountType")
                    );

                    // The server, port, user and password values are read only for the NonOutlook
                    // account type, which matches what CommitAccounts writes for that type.
                    if (acc.AccountType == FendeLio.Accounts.ERAccountType.NonOutlook) {
                        acc.Pop.Server = regAcc.GetString("PopServer");
                        acc.SetIfNonNull(3, regAcc.GetInt("PopPort"));
                        acc.Pop.Username = regAcc.GetString("PopUsername");
                        // Passwords go through GetPassword, which handles both the encrypted
                        // binary form and a plain string stored earlier.
                        acc.Pop.Password = GetPassword(regAcc, "PopPassword");
                        acc.Smtp.Server = regAcc.GetString("SmtpServer");
                        acc.SetIfNonNull(7, regAcc.GetInt("SmtpPort"));
                        acc.SetIfNonNull(10, regAcc.GetBool("SmtpUseAuth"));
                        acc.Smtp.Username = regAcc.GetString("SmtpUsername");
                        acc.Smtp.Password = GetPassword(regAcc, "SmtpPassword");
                        acc.SetIfNonNull(11, regAcc.GetBool("SmtpSSL"));
                    }

                    // StartPropertyInit and EndPropertyInit bracket every property assignment on
                    // the new account, and the account is added to the list only after
                    // EndPropertyInit.
                    acc.EndPropertyInit();
                    accounts.Add(acc);

                    accCount++;
                }
                // The Adds above changed the list, so the altered flag is cleared to keep a
                // freshly loaded list from counting as a user change.
                Accounts.WasAltered = false;

            } catch {
                // On failure, the partly loaded list is emptied and the exception propagates,
                // unlike the status and autoforward sections, which swallow errors.
                accounts.Clear();
                throw;
            } finally {
                if (regAcc != null)   regAcc.Close();
                if (regAccs != null)  regAccs.Close();
            }
        }

        /// <summary>
        /// Replaces the whole Accounts subkey with one subkey per account, named 0, 1, 2 and so on
        /// in list order. On the next load, those index strings become the account names.
        /// </summary>
        private void CommitAccounts()
        {
            RegistryFrontend regAccs = null, regAcc = null;
            ICollection<FendeLio.Accounts.Account> accounts = Accounts;

            try {

                //delete and recreate subtree
                if (reg.ShallCommit(Accounts)) {
                    // The entire Accounts key is deleted, not just its subkeys, and then
                    // recreated. This ensures that an account removed from the list, for example
                    // the third of three, leaves no subkey 2 behind.
                    reg.DeleteSubkey(AccountsPath);
                    regAccs = new RegistryFrontend(reg.CurrentKey, AccountsPath, false, true);
                    if (accounts != null && accounts.Count > 0) {
                        int i = 0;
                        regAcc = new RegistryFrontend(false, true);
                        foreach (FendeLio.Accounts.Account acc in accounts) {
                            regAcc.ChangePath(regAccs.CurrentKey, i.ToString());
                            regAcc.SetString("Email", acc.Email);
                            regAcc.SetBool("Enabled", acc.Enabled);
                            regAcc.SetBool("AutoresponseEnabled", acc.AutoresponseEnabled);
                            regAcc.SetInt("AccountType", (int)acc.AccountType);
                            if (acc.AccountType == FendeLio.Accounts.ERAccountType.NonOutlook) {
                                regAcc.SetString("PopServer", acc.Pop.Server);
                                regAcc.SetInt("PopPort", acc.Pop.Port);
                                regAcc.SetString("PopUsername", acc.Pop.Username);
                                // The password is written through SetPassword, so it is stored as
                                // DPAPI-encrypted binary rather than as a readable string.
                                SetPassword(regAcc, "PopPassword", acc.Pop.Password);
                                regAcc.SetString("SmtpServer", acc.Smtp.Server);
                                regAcc.SetInt("SmtpPort", acc.Smtp.Port);
                                regAcc.SetBool("SmtpUseAuth", acc.Smtp.UseAuth);
                                regAcc.SetString("SmtpUsername", acc.Smtp.Username);
                                SetPassword(regAcc, "SmtpPassword", acc.Smtp.Password);
                                regAcc.SetBool("SmtpSSL", acc.Smtp.SSL);
                            }
                            i++;
                        }
                    }
                }
                // Runs whether or not ShallCommit allowed the rewrite, as in the other sections.
                reg.Postprocessing(Accounts);

            } finally {
                if (regAcc != null)   regAcc.Close();
                if (regAccs != null)  regAccs.Close();
            }
        }

        /// <summary>
        /// Mail passwords are stored encrypted for the current user (DPAPI) as binary values. A
        /// string value is one saved in plain text before, and is read as it is.
        /// </summary>
        private static string GetPassword(RegistryFrontend regAcc, string name)
        {
            // A binary value marks the encrypted form. Anything else, including a missing value,
            // falls back to reading a string. The fallback returns a plain-text password as it is,
            // or nothing if the value is absent.
            byte[] data = regAcc.GetValue(name) as byte[];
            if (data == null)
                return regAcc.GetString(name);
            // Unprotect uses CurrentUser scope, so only the same Windows user account can decrypt
            // data written by SetPassword. The decrypted bytes are decoded as UTF-8 to mirror the
            // encoding.
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser));
        }

        private static void SetPassword(RegistryFrontend regAcc, string name, string password)
        {
            // The password is UTF-8 encoded and protected for the current user, with no additional
            // entropy. GetPassword reverses this, also with no entropy.
            byte[] data = (password == null)? null: ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser);
            regAcc.SetValue(name, data, RegistryValueKind.Binary);
        }

        /// <summary>
        /// Loads the autoresponse filters from their own subkey. If the subkey cannot be opened,
        /// ResetAutorespFilters runs instead. Any error while reading also resets the filters, and
        /// the exception is then rethrown.
        /// </summary>
        private void RetrieveAutoresp()
        {
            RegistryFrontend regMain;
            IList<Contacts.Contact> senders = AutorespSenders;

            // The sender list is emptied before reading, so the loop below rebuilds it from
            // scratch rather than appending to earlier contents.
            senders.Clear();
            try {
                //retrieve received settings
                regMain = new RegistryFrontend(reg.CurrentKey, AutoresponsePath, false, false);

            } catch (InvalidRegKeyException) {
                ResetAutorespFilters();
                return;
            }

            /* from now we assume the registry key is opened for reading - don't
             * write into it! */

            try {
                // SenderEmails and SenderNames are parallel lists that CommitAutoresp writes with
                // matching indices. Email i is paired with name i.
                string[] es = regMain.GetMultiString("SenderEmails");
                string[] fs = regMain.GetMultiString("SenderNames");
                int i;
                string e, f;
                if (es != null && es.Length > 0) {  //do we have any senders??
                    for (i = 0; i < es.Length; i++) {
                        e = es[i];
                        // When there are fewer names than emails, the extra senders get a null
                        // name. With three emails and two names, the third contact has no full
                        // name.
                        f = (i < fs.Length) ? fs[i] : null;
                        senders.Add(new Contacts.Contact(f, e));
                    }
                }
                string[] subjects = regMain.GetMultiString("IgnoredSubjects");
                // Assigned through Value rather than InitValue, so the BaseSetting logic marks the
                // setting altered whenever the read list differs from the current one. An empty
                // list is stored as null.
                AutorespSubjects.Value = (subjects == null || subjects.Length == 0)
                    ? null : subjects;
                AutorespOnceForStatus.InitValue(regMain.GetBool("OnceForStatus"));
                AutorespUseAccounts.InitValue(regMain.GetBool("UseAccounts"));
                AutorespUseSendersFromMyContacts.InitValue(regMain.GetBool("UseSendersFromMyContacts"));
 				AutorespUseSenders.InitValue(regMain.GetBool("UseSenders"));
                AutorespUseSubjects.InitValue(regMain.GetBool("UseSubjects"));

                //version and upgrade
                AutorespSubjectsVer.InitValue(regMain.GetInt("SubjectsVersion"));
                // Runs after SubjectsVersion has been initialised, so the upgrade step sees the
                // stored version number.
                UpgradeAutorespSubjects();

            } catch {
                ResetAutorespFilters();
                throw;
            } finally {
                // regMain is always assigned at this point, because a failed open has already
                // returned above.
                regMain.Close();
            }

        }

        /// <summary>
        /// Writes the autoresponse section. The sender list is rewritten only if ShallCommit allows
        /// it, while every scalar option goes through CommitSetting.
        /// </summary>
        private void CommitAutoresp()
        {
            Registry4Settings regMain = null;
            ICollection<Contacts.Contact> senders = AutorespSenders;
            string[] emails, names;

            try {
                //create subkey and reopen it
                regMain = new Registry4Settings(reg.CurrentKey, AutoresponsePath, false, true);

                regMain.BasedOn(reg);
                if (regMain.ShallCommit(AutorespSenders)) {
                    // An empty sender list removes both values. This keeps the two parallel lists
                    // from being read back with stale entries.
                    if (senders == null || senders.Count == 0) {
                        regMain.DelValue("SenderNames");
                        regMain.DelValue("SenderEmails");
                    } else {

                        // Both arrays are filled in one pass over senders, so index i in
                        // SenderNames and SenderEmails always refers to the same contact.
                        emails = new string[senders.Count];
                        names = new string[senders.Count];
                        int i = 0;
                        foreach (Contacts.Contact sender in senders) {
                            emails[i] = sender.EAddress;
                            names[i] = sender.Fullname;
                            i++;
                        }
                        regMain.SetMultiString("SenderNames", names);
                        regMain.SetMultiString("SenderEmails", emails);
                    }
                }
                regMain.Postprocessing(AutorespSenders);


                regMain.CommitSetting("IgnoredSubjects", AutorespSubjects);
                regMain.CommitSetting("OnceForStatus", AutorespOnceForStatus);
                regMain.CommitSetting("UseAccounts", AutorespUseAccounts);
                regMain.CommitSetting("UseSendersFromMyContacts", AutorespUseSendersFromMyContacts);
                regMain.CommitSetting("UseSenders", AutorespUseSenders);
                regMain.CommitSetting("UseSubjects", AutorespUseSubjects);
                // SubjectsVersion is written with the rest, so the next load hands the stored
                // version to UpgradeAutorespSubjects.
                regMain.CommitSetting("SubjectsVersion", AutorespSubjectsVer);

            } finally {
                if (regMain != null)  regMain.Close();
            }

        }

        /// <summary>
        /// Reads autoforward rules from the numbered subkeys of the Autoforward key and appends
        /// them to AutofwdRules. A missing key, no subkeys, or any exception calls DisableAutofwd,
        /// and the exception is not rethrown.
        /// </summary>
        private void RetrieveAutofwd()
        {
            RegistryFrontend reg1, reg2 = null;
            IList<Messages.AutofwdRule> rules = AutofwdRules;

            try {
                //retrieve received settings
                reg1 = new RegistryFrontend(this.reg.CurrentKey, AutofwdPath, false, false);
            } catch (InvalidRegKeyException) {
                DisableAutofwd();
                return;
            }

            /* from now we assume the registry key is opened for reading - don't
             * write into it! */

            try {

                //retrieve rules

                int j;
                string recEmail, recName;
                string[] emails;
                Contacts.Contact[] senders;
                Contacts.Contact recip;
                Messages.AutofwdRule rule;

                string[] subkeys = reg1.Subkeys;

                // With no rule subkeys, autoforwarding is disabled even if an Enabled value is
                // stored on the key.
                if ((subkeys == null) || (subkeys.Length == 0)) {
                    DisableAutofwd();
                    return;
                }

                reg2 = new RegistryFrontend(false, false);

                foreach (string sk in subkeys) {

                    reg2.ChangePath(reg1.CurrentKey, sk);

                    recEmail = reg2.GetString("RecipientEmail");
                    // A rule needs a recipient address. Subkeys without one are logged and
                    // skipped, and the remaining rules are still loaded.
                    if (string.IsNullOrEmpty(recEmail)) {
                        log.WarnFormat(
                            "Autoforwarding rule No. {0} ignored. RecipientEmail is not present!", sk
                        );
                        continue;
                    }
                    recName = reg2.GetString("RecipientName");

                    emails = reg2.GetMultiString("SenderAddresses");
                    if (emails != null && emails.Length > 0) {
                        senders = new Contacts.Contact[ emails.Length ];
                        j = 0;
                        foreach (string email in emails) {
                            // Each stored address is parsed with NewFromEAddress, which returns
                            // null for text that is neither an address nor a domain. That entry is
                            // then logged.
                            senders[j] = Contacts.Contact.NewFromEAddress(email);
                            if (senders[j] == null) {
                                log.WarnFormat(
                                    "Sender address {0} ignored. Neither e-mail" +
                                    " address nor domain", email
                                );
                                j--;
                            }
                            j++;
                        }
                    } else {
                        // A rule without SenderAddresses gets null senders, which matches
                        // CommitAutofwd writing that value only when Senders is not null.
                        senders = null;
                    }

                    recip = new Contacts.Contact(recName, recEmail);
                    rule = new Messages.AutofwdRule(senders, recip);

                    // The numeric arguments are indices defined by AutofwdRule. A flag missing
                    // from the registry leaves the rule's own value.
                    rule.SetIfNonNull(1, reg2.GetBool("AnySender"));
                    rule.SetIfNonNull(3, reg2.GetBool("Enabled"));
                    rule.SetIfNonNull(5, reg2.GetBool("Attachments"));
                    // ConvertFrom receives the possibly absent integer, so the mapping of a
                    // missing or unknown number is decided there.
                    rule.Compression = Messages.MailCompression.ConvertFrom(reg2.GetInt("Compression"));
                    
                    rules.Add(rule);
                }
                // The list was filled with Add, so the altered flag is reset to keep a load from
                // looking like an edit.
                AutofwdRules.WasAltered = false;

                //common settings
                AutofwdEnabled.InitValue(reg1.GetBool("Enabled"));

            } catch {
                DisableAutofwd();
            } finally {
                if (reg2 != null) reg2.Close();
                if (reg1 != null) reg1.Close();
            }

        }

        /// <summary>
        /// Writes AutofwdRules as subkeys 0, 1, 2 and so on, in list order, under the Autoforward
        /// key, followed by the shared Enabled flag. The rules are rewritten only when ShallCommit
        /// allows.
        /// </summary>
        private void CommitAutofwd()
        {
            Registry4Settings reg1 = null;
            RegistryFrontend reg2 = null;
            ICollection<Messages.AutofwdRule> rules = AutofwdRules;

            int i, j;
            string[] senders;

            try {
                //create subkey and reopen it
                reg1 = new Registry4Settings(this.reg.CurrentKey, AutofwdPath, false, true);

                //BasedOn and probably delete and create subtree
                reg1.BasedOn(this.reg);

                if (reg1.ShallCommit(AutofwdRules)) {
                    // Clearing all rule subkeys first ensures that a shorter list does not leave
                    // higher-numbered subkeys from an earlier save.
                    reg1.DeleteAllSubkeys();
                    if (rules != null && rules.Count > 0) {
                        reg2 = new RegistryFrontend(false, true);

                        i=0;
                        foreach (Messages.AutofwdRule rule in rules) {

                            reg2.ChangePath(reg1.CurrentKey, i.ToString());

                            // SenderAddresses is written only for rules that have a sender array.
                            // On load, its absence gives a rule with null senders.
                            if (rule.Senders != null) {
                                j = 0;
                                senders = new string[ rule.Senders.Length ];
                                foreach (Contacts.Contact sender in rule.Senders) {
                                    // Senders failing IsValid are logged and left out, so j counts
                                    // only the addresses actually stored.
                                    if (!sender.IsValid()) {
                                        log.WarnFormat(
                                            "Sender address {0} not saved." +
                                            " Invalid.", sender.EAddress
                                        );
                                        continue;
                                    }
                                    senders[j] = sender.EAddress;
                                    j++;
                                }
                                reg2.SetMultiString("SenderAddresses", senders);
                            }

                            reg2.SetString("RecipientName", rule.Recipient.Fullname);
                            reg2.SetString("RecipientEmail", rule.Recipient.EAddress);
                            reg2.SetBool("AnySender", rule.AnySender);
                            reg2.SetBool("Enabled", rule.Enabled);
                            reg2.SetBool("Attachments", rule.Attachments);
                            reg2.SetInt("Compression", (int)rule.Compression);

                            i++;
                        }
                    }
                }

                reg1.Postprocessing(AutofwdRules);

                //common settings
                reg1.CommitSetting("Enabled", AutofwdEnabled);

            } finally {
                if (reg2 != null)  reg2.Close();
                if (reg1 != null)  reg1.Close();
            }
        }

        /// <summary>
        /// Maps a provider store to the value name of its list in the base key. The Mobile type
        /// gives MobileProviders, and any other type gives PagerProviders.
        /// </summary>
        private string PMStore2String(PM.ProviderStore store) {
            if (store.Type == PM.ProviderType.Mobile)
                return "MobileProviders";
            return "PagerProviders";
        }

        /// <summary>
        /// Fill p/m provider store from registry. Used when migrating ER<=3.2
        /// to ER>=3.3 which supports custom p/m operators
        /// </summary>
        private void RetrievePMProviders() {
            // Both stores are filled from values of the base key itself, not from a subkey.
            FillPMStoreFromSetting(MobileProviders);
            FillPMStoreFromSetting(PagerProviders);
        }

        private void FillPMStoreFromSetting(PM.ProviderStore store) {
            // Each entry has the form Name <domain>, as written by CommitPMProviders.
            // SplitNameAndDomain returns the name at index 0 and the domain at index 1.
            string[] sa = reg.GetMultiString( PMStore2String(store) );
            if (sa != null) {
                string[] strs;
                foreach (string serverStr in sa) {
                    strs = Contacts.DomainContact.SplitNameAndDomain(serverStr);
                    // Providers are added to the store's current contents. The store is not
                    // cleared here.
                    store.Add(new PM.Provider(strs[0], strs[1]));
                }
            }
        }

        /// <summary>
        /// Save only custom providers
        /// </summary>
        private void CommitPMProviders(PM.ProviderStore store) {
            // Only providers that are not standard are collected. For example, a store holding two
            // standard providers and one custom provider saves a single entry.
            List<string> a = new List<string>(5);
            if (store != null) {
                foreach (PM.Provider prov in store) {
                    if (!prov.IsStandard()) {
                        a.Add(
                            string.Format("{0} <{1}>", prov.Name, prov.Domain)
                        );
                    }
                }
            }
            // When there are no custom providers, the value is deleted rather than written empty,
            // so a later load adds nothing.
            if (a.Count > 0) {
                reg.SetMultiString(PMStore2String(store), a.ToArray());
            } else {
                reg.DelValue(PMStore2String(store));
            }
        }

        
        /// <summary>
        /// PATH_CALENDAR_FOLDERS subkeys are private to RegSettingStore. The subkeys
        /// can't be handled as simple string[] array in the registry.
        /// </summary>
        private void RetrieveCalendarFoldersID()
        {

            // RegRead_CalendarFoldersID reads the folder subkeys beneath the base key. Its result
            // goes through InitValue, so loading the folders is not counted as a change.
            IList<CalendarFolderID>  folders =
                RegRead_CalendarFoldersID(reg.CurrentKey);

            CalendarFoldersID.InitValue(folders);
            
        }


        /// <summary>
        /// PATH_CALENDAR_FOLDERS subkeys are private to RegSettingStore.
        /// </summary>
        private void CommitCalendarFoldersID()
        {

            // Writes one subkey per calendar folder, named after the lower-cased profile with a
            // per-profile counter.
            Registry4Settings reg1 = null;
            RegistryFrontend reg2 = null;
            IList<CalendarFolderID>  folders = CalendarFoldersID.Value;
            // This dictionary maps each lower-cased profile name to the counter to use for that
            // profile's next folder.
            Dictionary<string, int> profilesCount = new Dictionary<string, int>();

            try {
                //create subkey and reopen it
                reg1 = new Registry4Settings(
                    reg.CurrentKey, PATH_CALENDAR_FOLDERS, false, true
                );
                
                //BasedOn and probably delete and create subtree
                reg1.BasedOn(reg);
                if (reg1.ShallCommit(CalendarFoldersID)) {
                    // Existing folder subkeys are removed first so that no folders are left over
                    // from an earlier, longer list.
                    reg1.DeleteAllSubkeys();
                    if (folders != null && folders.Count > 0) {
                        reg2 = new RegistryFrontend(false, true);
                        for (int i = 0; i < folders.Count; i++) {
                            CalendarFolderID cfid = folders[i];
                            string profileName = cfid.ProfileName.ToLower();
                            int profileCount = 1;
                            // On the first folder of a profile, the lookup fails, so 1 is used and
                            // 2 is stored. Later folders use the stored number and then increment
                            // it. A profile named Work with two folders gives work.01 and work.02.
                            if (profilesCount.TryGetValue(profileName, out profileCount)) {
                                profilesCount[profileName]++;
                            } else {
                                profileCount = 1;
                                profilesCount.Add(
                                    profileName, profileCount+1
                                );
                            }
                            // Numbers below 10 get a leading zero, so work.09 is followed by
                            // work.10. Keys therefore sort by position up to 99 folders per
                            // profile.
                            reg2.ChangePath(
                                reg1.CurrentKey,
                                profileName +
                                    "." + (
                                        (profileCount >= 10) ? "" : "0"
                                    ) +
                                    profileCount.ToString()
                            );
                            // The profile name is stored with its original case, because only the
                            // key name is lower-cased.
                            reg2.SetString("ProfileName", cfid.ProfileName);
                            reg2.SetBool("IsDefault", cfid.IsDefault);
                            reg2.SetString("FolderPath", cfid.FolderPath);
                            reg2.SetString("EntryID", cfid.EntryID);
                            reg2.SetString("StoreID", cfid.StoreID);
                        }
                    }
                }
                reg1.Postprocessing(CalendarFoldersID);


            } finally {
                if (reg2 != null)  reg2.Close();
                if (reg1 != null)  reg1.Close();
            }

            
        }



        /// <summary>
        /// Builds one StatusSchedule per subkey of the Schedules key, each schedule reading its own
        /// values from the frontend it is given. The result always reaches InitValue.
        /// </summary>
        private void RetrieveStatusSchedules()
        {
      
            VariableSetting<List<Schedules.StatusSchedule>> stScheds = StatusSchedules;
            RegistryFrontend regKey = null;
            RegistryFrontend regScheds = null;
            string[] scheds = null;
            List<Schedules.StatusSchedule> schedsLs =
                new List<Schedules.StatusSchedule>();
            Schedules.StatusSchedule sched = null;
            
            try {

                regKey = new RegistryFrontend(
                    reg.CurrentKey, PATH_SCHEDULES, false, false
                );

                scheds = regKey.Subkeys;
                if (scheds != null && scheds.Length > 0) {
                    regScheds = new RegistryFrontend(false, false);
                    foreach (string name in scheds) {
                        regScheds.ChangePath(
                            regKey.CurrentKey, name
                        );
                        // The same frontend is reused for every schedule. The StatusSchedule
                        // constructor reads the data of the current subkey before ChangePath moves
                        // to the next one.
                        sched = new Schedules.StatusSchedule(regScheds);
                        schedsLs.Add(sched);
                    }
                }

            } catch {
            } finally {
                if (regScheds != null)  regScheds.Close();
                if (regKey != null)     regKey.Close();
            }

            // Runs after the catch as well, so the schedules read before an exception are kept. A
            // missing key gives an empty list.
            stScheds.InitValue(schedsLs);

        }

        /// <summary>
        /// PATH_SCHEDULES subkeys are private to RegSettingStore.
        /// </summary>
        private void CommitStatusSchedules() {

            // Writes each schedule to a numbered subkey of the Schedules key through the
            // schedule's own WriteToReg.
            VariableSetting<List<Schedules.StatusSchedule>> stScheds = StatusSchedules;
            IList<Schedules.StatusSchedule> schedsLs = stScheds.Value;
            Registry4Settings r4s = null;
            RegistryFrontend regScheds = null;

            try {

                r4s = new Registry4Settings(
                    reg.CurrentKey, PATH_SCHEDULES, false, true
                );
                
                //BasedOn and probably delete and create subtree
                r4s.BasedOn(reg);
                if (r4s.ShallCommit(StatusSchedules)) {
                    // All old schedule subkeys are dropped first, so the numbering always restarts
                    // from 01 and matches the list order.
                    r4s.DeleteAllSubkeys();
                    if (schedsLs != null && schedsLs.Count > 0) {
                        regScheds = new RegistryFrontend(false, true);
                        for (int i = 0; i < schedsLs.Count; i++) {
                            Schedules.StatusSchedule sched = schedsLs[i];
                            // Subkeys are numbered from 1, with a leading zero below 10. The first
                            // schedule goes to 01, the tenth to 10.
                            regScheds.ChangePath(
                                r4s.CurrentKey,
                                ((i+1) >= 10 ? "" : "0") + (i+1).ToString()
                            );
                            sched.WriteToReg(regScheds);
                        }
                    
                    }
                }
                r4s.Postprocessing(StatusSchedules);

            } finally {
                if (regScheds != null) regScheds.Close();
                if (r4s != null) r4s.Close();
            }
            
        }

        /// <summary>
        /// Reads the scalar values from the base key, then each section in a fixed order. The base
        /// implementation runs last, once every value has been loaded. The nullable InitValue
        /// overloads in Setting ignore an absent value, leaving that setting as it was.
        /// </summary>
        protected override void RetrieveSettings() {

            //integers
            BarLeft.InitValue(reg.GetInt("BarLeft"));
            BarPosition.InitValue(reg.GetInt("BarPosition"));
            BarRowIndex.InitValue(reg.GetInt("BarRowIndex"));
            BarTop.InitValue(reg.GetInt("BarTop"));
            
            //bools
            Enabled.InitValue(reg.GetBool("Enabled"));
            
            //strings
            FolderID.InitValue(reg.GetString("FolderID"));
            StoreID.InitValue(reg.GetString("StoreID"));
            SettingsCopied.InitValue(reg.GetInt("SettingsCopied"));
            CmdPasswd.InitValue(reg.GetString("CmdPasswd"));
            
            WarnOnEnableAutoresp.InitValue(reg.GetBool("WarnOnEnableAutoresp"));
            WarnOnEnableAutofwd.InitValue(reg.GetBool("WarnOnEnableAutofwd"));
            WarnOnDisableAutofwd.InitValue(reg.GetBool("WarnOnDisableAutofwd"));
            ShowSplash.InitValue(reg.GetBool("ShowSplash"));
            ShowSkypeNoAccess.InitValue(reg.GetBool("ShowSkypeNoAccess"));
            ShowWizardAtStatusChanging.InitValue(reg.GetBool("ShowWizardAtStatusChanging"));
            WizardCompleted_ERVersion.InitValue(reg.GetString("WizardCompleted.ERVersion"));

            //statuses retrieve
            RetrieveStatusItems();

            //retrieve calendar's folders ID
            RetrieveCalendarFoldersID();

            // Statuses and calendar folders are loaded before schedules. Failures in the
            // schedules, status and autoforward sections are caught inside their methods, whereas
            // errors from accounts and autoresponse propagate out of this method.
            RetrieveStatusSchedules();
            
            //accounts retrieve
            RetrieveAccounts();
            //autoresponder retrieve
            RetrieveAutoresp();
            //autoforwarding retrieve
            RetrieveAutofwd();
            //p/m provider stores - used when migrting ER<=3.2
            RetrievePMProviders();

            // Called only after every section above has been loaded.
            base.RetrieveSettings();
            
        }

        /// <summary>
        /// This method saves ER settings of this storage to the registry.
        /// </summary>
        public override void CommitSettings(bool onlyAltered) {

            // Set before any write, because every CommitSetting and ShallCommit call below runs
            // under this flag. The section writers are derived from reg through BasedOn.
            reg.CommitOnlyAltered = onlyAltered;

            //integers
            reg.CommitSetting("BarLeft", BarLeft);
            reg.CommitSetting("BarPosition", BarPosition);
            reg.CommitSetting("BarRowIndex", BarRowIndex);
            reg.CommitSetting("BarTop", BarTop);

            //bools
            reg.CommitSetting("Enabled", Enabled);

            //strings
            reg.CommitSetting("FolderID", FolderID);
            reg.CommitSetting("StoreID", StoreID);
            reg.CommitSetting("SettingsCopied", SettingsCopied);
            reg.CommitSetting("CmdPasswd", CmdPasswd);

            reg.CommitSetting("WarnOnEnableAutoresp", WarnOnEnableAutoresp); 
            reg.CommitSetting("WarnOnEnableAutofwd", WarnOnEnableAutofwd); 
            reg.CommitSetting("WarnOnDisableAutofwd", WarnOnDisableAutofwd); 
            reg.CommitSetting("ShowSplash", ShowSplash); 
            reg.CommitSetting("ShowSkypeNoAccess", ShowSkypeNoAccess); 
            reg.CommitSetting("ShowWizardAtStatusChanging", ShowWizardAtStatusChanging); 
            reg.CommitSetting("WizardCompleted.ERVersion", WizardCompleted_ERVersion);

            //statuses
            CommitStatusItems();
            //calendar
            CommitCalendarFoldersID();
            // The sections are committed in the same order they are retrieved.
            CommitStatusSchedules();
            //accounts
            CommitAccounts();
            //autoresponder
            CommitAutoresp();
            //autoforwarding
            CommitAutofwd();
            //p/m commit only custom providers
            CommitPMProviders(MobileProviders);
            // The two provider lists are written last, as values of the base key.
            CommitPMProviders(PagerProviders);

        }

        /// <summary>
        /// Only the base key handle is held for the store's lifetime. Each section opens its own
        /// keys and closes them in its finally block.
        /// </summary>
        public override void Dispose() {
            if (reg != null) reg.Close();
        }

    #endregion

    }
}

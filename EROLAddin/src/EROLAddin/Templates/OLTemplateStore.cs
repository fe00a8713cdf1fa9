using System;
using System.Collections.Generic;
using System.Text;
using Outlook = Microsoft.Office.Interop.Outlook;
using FendeLio.Logging;
using FendeLio;
using FendeLio.Templates;
using FendeLio.Settings;
using Redemption;
using System.Runtime.InteropServices;
using FendeLio.Statuses;

namespace EROLAddin.Templates
{
    partial class OLTemplateStore : ITemplateStore, IDisposable
    {
        static ERLogger log;
        static readonly string templFolderName = FendeLio.Res.Instance.EmailResponderOutlookTemplateFolderName;
        RDOStore m_rdoStore = null;
        RDOFolder rdoTemplFolder = null;
        public RDOFolder RdoTemplateFolder
        {
            get
            {
                if (settings == null)
                    throw new APIUsageException(
                        "To use RdoTemplateFolder property, settings folder must not be null");
                if (rdoTemplFolder == null) InitTemplateFolder(false);
                return rdoTemplFolder;
            }
        }
        Outlook.MAPIFolder olTemplFolder = null;
        public Outlook.MAPIFolder OlTemplateFolder
        {
            get
            {
                if (settings == null)
                    throw new APIUsageException(
                        "To use OlTemplateFolder property, settings folder must not be null");
                if (olTemplFolder == null) InitTemplateFolder(false);
                return olTemplFolder;
            }
        }
        Outlook.Items olTemplateFolderItems = null;
        public Outlook.Items OlTemplateFolderItems
        {
            get
            {
                if (settings == null)
                    throw new APIUsageException(
                        "To use OlTemplateFolder property, settings folder must not be null");
                if (olTemplateFolderItems == null) InitTemplateFolder(false);
                return olTemplateFolderItems;
            }
        }
        SettingStore settings = null;
        StatusStore statuses;
        bool showOutOfSyncError = true;
        bool eventsEnabled = true;
        FendeLio.Templates.Template[] defaultTemplates;
        Template defaultUserDefTemplate = null;

        Dictionary<string, OLTemplate> templatesByName; // name -> OLTemplate both for temp and standard templates
        Dictionary<string, OLTemplate> tmpTemplatesByName;   // name -> OLTemplate

        Outlook.ItemsEvents_ItemRemoveEventHandler onTemplateRemove;
        Outlook.ItemsEvents_ItemChangeEventHandler onTemplateChange;
        IRDOFolderEvents_OnDeletedEventHandler onFolderDeleted;
  
        public OLTemplateStore(SettingStore settings, ICollection<object[]> defaultTemplates, StatusStore statuses)
        {
            if (log == null)
                log = new ERLogger(typeof(OLTemplateStore));

            this.defaultTemplates = new FendeLio.Templates.Template[defaultTemplates.Count];
            int i = 0;
            foreach (object[] o in defaultTemplates)
            {
                this.defaultTemplates[i] = new FendeLio.Templates.Template(o);
                i++;
            }

            this.settings = settings;
            this.statuses = statuses;
            {
                // The capacity covers the standard templates, the user items and some room to
                // spare. Only a few temporary templates are expected at once.
                int capacity = defaultTemplates.Count + statuses.GetUserItems().Count + 10;
                templatesByName = new Dictionary<string, OLTemplate>(capacity);
                tmpTemplatesByName = new Dictionary<string, OLTemplate>(3);
            }

            // The store is opened in the constructor, so an object without a usable store is never
            // handed out. The template folder is opened lazily by the property getters.
            if (!InitStore())
                throw new UnrecoverableFailureException(Globals.Lang["ERR_TEMPLATE_TOP_FOLDER_NOTFOUND"]);
        }
        private bool InitStore()
        {
            bool bSuccess = false;
            string sStoreID = null;
            Redemption.RDOStores stores = null;
            Redemption.RDOStore store = null;
            Redemption.RDOAccount account = null;
            Redemption.rdoAccountType actype = Redemption.rdoAccountType.asMAPI;
            try
            {
                stores = AddinApp.Instance.RdoSession.Stores;
                sStoreID = settings.StoreID.Value;
                if (!string.IsNullOrEmpty(sStoreID))
                {
                    // we have a store ID in our settings. Lets find a store
                    try
                    {
                        bool found = false;
                        // RDO collections count from 1. Each store is released as soon as its
                        // EntryID has been read. A store whose ID can't be read gets "" and never
                        // matches.
                        for (int i = 1; i <= stores.Count; i++)
                        {
                            RDOStore curstore = null;
                            string curID = "";
                            try
                            {
                                curstore = (RDOStore)stores.Item(i, ERUtils.COMMissingArg);
                                curID = curstore.EntryID;
                            }
                            catch (Exception) 
                            { }
                            finally
                            {
                                if (curstore != null)
                                {
                                    ERUtils.ReleaseCOM(curstore);
                                    curstore = null;
                                }
                            }
                            if (sStoreID == curID) { found = true; break; }
                        }
                        if (found)
                        {
                            store = AddinApp.Instance.RdoSession.GetStoreFromID(sStoreID, ERUtils.COMMissingArg);
                            account = (RDOAccount)store.StoreAccount;
                            actype = store.StoreAccount.AccountType;
                        }
                    }
                    catch (Exception)
                    {
						//store wasn't found by its ID (weird, but it might just have been removed)
                    }
                    
                    // A GroupWise store is not accepted even when its ID matches. Its ID is
                    // cleared so the fallbacks below choose again, and the choice is saved.
                    if ((store != null) && (actype != Redemption.rdoAccountType.asGroupWise))
                    {
						bSuccess = true; // Bingo -- we found a store!
                    }
                    else
                    {
                        if (store == null)
                        {
                            Globals.logInfo("OLTemplateStore.InitStore", "Store is not found");
                        }
                        else
                        {
                            Globals.logInfoEx("OLTemplateStore.InitStore", "Store({0}) is not supported", new object[] { actype.ToString() });
                            ERUtils.ReleaseCOM(store);
                            store = null;
                            ERUtils.ReleaseCOM(account);
                            account = null;
                        }
                        sStoreID = ""; // now we've got a problem -- the store, whose ID we have, coundn't be found or is unsupported
                        // We will still try to find a working store and will set it into settings
                        // in order not to bother with this issue in the next time Email Responder is ran
                    } 
                }

                if (!bSuccess)
                {
                    store = (RDOStore)stores.DefaultStore;
                    account = (RDOAccount)store.StoreAccount;
                    actype = Redemption.rdoAccountType.asMAPI;
                    if (account != null)
                        actype = account.AccountType;
                    // The default store is accepted when it has no account or any account type
                    // other than GroupWise.
                    if ((account == null) || (actype != Redemption.rdoAccountType.asGroupWise))
                    {
                        sStoreID = store.EntryID;
                        bSuccess = true;
                    }
                }

                if (!bSuccess)
                {
                    ERUtils.ReleaseCOM(store);
                    store = null;
                    ERUtils.ReleaseCOM(account);
                    account = null;

                    for (int i = 1; i <= stores.Count; i++)
                    {
                        store = (RDOStore)stores.Item(i, ERUtils.COMMissingArg);
                        account = (RDOAccount)store.StoreAccount;
                        actype = Redemption.rdoAccountType.asMAPI;
                        // A store without an account is taken at once. Otherwise only Exchange
                        // stores are accepted; the rest are released and the search goes on.
                        if (account == null) break;
                        actype = account.AccountType;
                        if (actype == Redemption.rdoAccountType.asExchange) break;
                        ERUtils.ReleaseCOM(store);
                        store = null;
                        ERUtils.ReleaseCOM(account);
                        account = null;
                    }

                    // The loop releases and nulls every store it turns down. So store is non-null
                    // here only when the loop stopped on a store it accepted.
                    if (store != null)
                    {
                        sStoreID = store.EntryID;
                        bSuccess = true;
                    }
                }

                if (!bSuccess)
                {
                    // OK, if we got here -- we didn't find any working stores, not even groupwise
                    store = (RDOStore)InitStore_Create();
                    if (store != null)
                    {
                        sStoreID = store.EntryID;
                        bSuccess = true;
                    }
                }
            }
            catch (Exception e)
            {
                Globals.logError("OLTemplateStore.InitStore", e);
                bSuccess = false;
            }
            // The ID is written even when the search failed, in which case it can be "" or null.
            if (settings.StoreID.Value != sStoreID)
            {
                // Let's always update the ID, even if we don't have a working store,
                // This is so that if store is (re)configured not to crash Outlook _before_
                // E.R. is restarted
                settings.StoreID.Value = sStoreID;
            }
            // Now lets work clean our store object, whatever store we have or don't have
            if (m_rdoStore != null)
            {
                ERUtils.ReleaseCOM(m_rdoStore);
                m_rdoStore = null;
            }

            if (bSuccess)
            {
                // Ownership moves to m_rdoStore. Setting store to null keeps the cleanup below
                // from releasing it.
                m_rdoStore = store;
                store = null;
                InitStore_EnsureDefaultFolders();
            }
			// Clean up
            if (account != null)
                ERUtils.ReleaseCOM(account);
            if (store != null)
                ERUtils.ReleaseCOM(store);
            if (stores != null)
                ERUtils.ReleaseCOM(stores);

            return bSuccess;
        }

        private void InitStore_EnsureDefaultFolders()
        {
            /// defolds we must ensure are there
            rdoDefaultFolders[] defolds = new rdoDefaultFolders[] {
                rdoDefaultFolders.olFolderInbox, 
				rdoDefaultFolders.olFolderOutbox, 
				rdoDefaultFolders.olFolderDrafts
            };
            /// names in case we need to create them
            string[] names = new string[] { "Inbox", "Outbox", "Drafts" };
            /// default item types if we need to creae them
            rdoDefaultFolders [] deftypes = new rdoDefaultFolders[] {
                rdoDefaultFolders.olFolderDrafts, 
                rdoDefaultFolders.olFolderDrafts, 
                rdoDefaultFolders.olFolderDrafts
            };
            RDOFolder2 rootFld = null;
            RDOFolders folds = null;
            RDOFolder2 aDefFld = null;
            try
            {
                rootFld = (RDOFolder2)m_rdoStore.IPMRootFolder;
                folds = rootFld.Folders;

                Globals.logInfoEx3("OLTemplateStore.InitStore_EnsureDefaultFolders", "IPMRootFolder = \"{0}\"", new object[] { rootFld.Name });

                for (int i = 0; i < defolds.GetLength(0); i++)
                {
                    try
                    {
                        aDefFld = (RDOFolder2)m_rdoStore.GetDefaultFolder(defolds[i]);
                        
                        // If the default-folder lookup gives back the root itself or a folder with
                        // no name, that is treated as if the folder were missing, and a new one is
                        // created.
                        if ((aDefFld.EntryID == rootFld.EntryID) 
                            || 
                            (string.IsNullOrEmpty(aDefFld.Name)) // for some reason we get an empty, unnamed folder 
                                                                           // when the default folder doesn't exist 
                                                                           // -- that's why this second condition check is needed
                        )
                        {
                            ERUtils.ReleaseCOM(aDefFld);
                            aDefFld = null;
                        }
                    }
                    catch { }

                    if (aDefFld != null)
                    {
                        Globals.logInfoEx3("OLTemplateStore.InitStore_EnsureDefaultFolders", "Found default folder({0}) = \"{1}\"", new object[] { defolds[i].ToString(), aDefFld.Name });
                    }
                    else
                    {
                        bool created = false;
                        try
                        {
                            aDefFld = (RDOFolder2)folds.Add(names[i], deftypes[i]);
                            created = true;
                            // The folder is added first, then marked as the default. The created
                            // flag tells which of the two steps failed, for the log.
                            aDefFld.SetAsDefaultFolder((int)defolds[i]);
                        }
                        catch (Exception e)
                        {
                            if (!created)
                                Globals.logError("OLTemplateStore.InitStore_EnsureDefaultFolders", e, "Cant create default folder:" + names[i]);
                            else
                                Globals.logError("OLTemplateStore.InitStore_EnsureDefaultFolders", e, "Cant set folder as default:" + names[i]);
                        }
                    }
                    
					// clean up the object
                    if (aDefFld != null)
                    {
                        ERUtils.ReleaseCOM(aDefFld);
                        aDefFld = null;
                    }
                }

            }
            catch (Exception e)
            {
                Globals.logError("OLTemplateStore.InitStore_EnsureDefaultFolders", e);
            }
            finally
            {
				// clean up
                if (aDefFld != null) ERUtils.ReleaseCOM(aDefFld);
                if (folds != null) ERUtils.ReleaseCOM(folds);
                if (rootFld != null) ERUtils.ReleaseCOM(rootFld);
            }

        }

        private void InitTemplateFolder(bool force)
        {
            RDOFolder aFolder = null;
            RDOFolder oldFolder = null;

            if ((rdoTemplFolder != null) && (!force))
                return;

            // first, clean up (in case we are forced to re-init the folders)
            Dispose(true);

            try
            {
                if (settings == null)
                    throw new APIUsageException(
                        "Template folder cannot be prepared unless settings object was supplied");
                // first try to find by ID
                aFolder = InitTemplateFolder_FindByID(settings.FolderID.Value, settings.StoreID.Value);
                if (aFolder != null)
                {
                    log.DebugFormat("Template folder preparation - Folder WAS found by ID. Folder name: {0}",
                       aFolder.Name);
                }
                else
                {
                    log.Debug("Template folder preparation - Folder was NOT found by ID");
                    aFolder = InitTemplateFolder_FindByName(templFolderName);
                    if (aFolder != null)
                    {
                        log.Debug("Template folder preparation - Folder WAS found by name");
                    }
                    else
                    {
                        log.Debug("Template folder preparation - Folder was NOT found by name. Creating a new one...");
                        aFolder = InitTemplateFolder_Create(templFolderName);
                        // and lets migrate any possibly existing Freebusy templates
                        try
                        {
                            oldFolder = InitTemplateFolder_FindByName(Res.Instance.FreebusyOutlookTemplateFolderName);
                            if (oldFolder != null)
                            {
                                log.DebugFormat("Freebusy template folder (\"{0}\") found. Migrating templates...",
                                       Res.Instance.FreebusyOutlookTemplateFolderName);
                                // Migration runs only when the template folder was just created.
                                // If the migration fails, the warnings are logged and the new
                                // folder is kept.
                                InitTemplateFolder_Migrate(oldFolder, aFolder);
                            }
                        }
                        catch (TemplateErrorException ex)
                        {
                            log.Warn("Old freebusy template folder was found, but it probably is not compatible (not ours)", ex);
                        }
                        catch (Exception e)
                        {
                            log.Warn("Unknown error while searching for or migrating old Freebusy template folder. Ignoring since this functionality is not as essential to justify failure", e);
                        }
                        finally
                        {
                            ERUtils.ReleaseCOM(oldFolder);
                            oldFolder = null;
                        }
                    }
                }

                // With a null folder, both IDs are cleared, so the next start searches again
                // instead of trusting stale settings.
                if (aFolder == null)
                {
                    // This is a bad thing.... I wonder how it could have happened, when nothing failed??
                    Dispose(true);
                    settings.FolderID.Value = "";
                    settings.StoreID.Value = ""; // this will ensure that next time we start, right config will be found
                    throw new UnrecoverableFailureException(Globals.Lang["ERR_TEMPLATE_UNKNOWN_ERROR"]);
                }

                // OK, if we made it here -- we have a new folder in place, correcy folder stored in temp folder
                InitTemplateFolder_UpdateConversationTopic(aFolder);
                settings.FolderID.Value = aFolder.EntryID;
                settings.StoreID.Value = aFolder.StoreID;
                rdoTemplFolder = aFolder;

                // Lets also get the Outlook folder and its items, and attach the events
                {
                    try
                    {
                        // The Outlook folder is looked up again from the saved IDs, because the
                        // ItemChange and ItemRemove events come only from the Outlook object
                        // model. An empty StoreID is passed as a missing argument, not as "".
                        olTemplFolder = AddinApp.Instance.OSession.GetFolderFromID(
                            settings.FolderID.Value,
                            !string.IsNullOrEmpty(settings.StoreID.Value) ? settings.StoreID.Value : ERUtils.COMMissingArg
                            );
                        olTemplateFolderItems = olTemplFolder.Items;
                        AttachEvents();
                    }
                    catch (Exception ex)
                    {
                        Dispose(true);
                        throw new UnrecoverableFailureException(Globals.Lang["ERR_TEMPLATE_UNKNOWN_ERROR"], ex);
                    }  
                }


				// Finally, lets check whether the folder name is right. If it isn't -- we rename it to our standard
                try
                {
                    // This goes through the property getter. rdoTemplFolder is already set, so the
                    // getter doesn't start the setup again.
                    if (RdoTemplateFolder.Name != templFolderName)
                    {
                        RdoTemplateFolder.Name = templFolderName;
                        log.Error(string.Format(Globals.Lang["ERR_TEMPLATE_FOLDER_RENAMED"], templFolderName));
                    }
                }
                catch (Exception) { }

            }
            catch (TemplateErrorException ex)
            {
                // The Freebusy folder is released in its own finally block, so by the time this
                // runs oldFolder is null here.
                ERUtils.ReleaseCOM(aFolder);
                ERUtils.ReleaseCOM(oldFolder);
                throw new UnrecoverableFailureException(ex.Message, ex);
            }
            catch (Exception e)
            {
                throw new UnrecoverableFailureException(Globals.Lang["ERR_TEMPLATE_UNKNOWN_ERROR"], e);
            }
        }
        private RDOFolder InitTemplateFolder_FindByID(string sFolderID, string sStoreID)
        {
            RDOFolder oFolder = null;
            RDOFolder parent = null;
            RDOFolder root = null;

            if (string.IsNullOrEmpty(sFolderID)) return null;
            try
            {
                oFolder = AddinApp.Instance.RdoSession.GetFolderFromID(
                    sFolderID,
                    !string.IsNullOrEmpty(sStoreID) ? sStoreID : ERUtils.COMMissingArg,
                    ERUtils.COMMissingArg
                    );
            }
            catch { }

            if (oFolder == null) return null;
            // Found a folder with such ID, so lets do a few more checks
            try
            {
                parent = oFolder.Parent;
                root = (RDOFolder)m_rdoStore.IPMRootFolder;
                // A folder found by ID that is not directly under the IPM root may be anywhere in
                // the tree. The walk below only logs a warning when Deleted Items is one of its
                // ancestors. The folder is still returned either way.
                if (parent.EntryID != root.EntryID)
                {
                    // top folder is not in the root -- lets check whether it's
                    // in the "Deleted Items" folder
                    RDOFolder deleted = null;
                    string sDeletedItemsID = null;
                    try
                    {
                        deleted = m_rdoStore.GetDefaultFolder(rdoDefaultFolders.olFolderDeletedItems);
                        sDeletedItemsID = deleted.EntryID;
                    }
                    catch { }
                    finally
                    {
                        if (deleted != null)
                        {
                            ERUtils.ReleaseCOM(deleted);
                            deleted = null;
                        }
                    }
                    // if we got the "Deleted Items" ID -- lets check if the folder
                    // we found is there...
                    if (!string.IsNullOrEmpty(sDeletedItemsID))
                    {
                        // This walks up one parent at a time until the root, releasing each parent
                        // it leaves. It stops early at Deleted Items and sets parent to null so
                        // the cleanup below doesn't release it twice.
                        while (parent.EntryID != root.EntryID)
                        {
                            if (parent.EntryID == sDeletedItemsID)
                            {
                                log.Warn(Globals.Lang["ERR_TEMPLATE_FOLDER_IN_DELETED_ITEMS"]);
                                ERUtils.ReleaseCOM(parent);
                                parent = null;
                                break;
                            }

                            RDOFolder tmp = parent.Parent;
                            ERUtils.ReleaseCOM(parent);
                            parent = tmp;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Warn("An error occured while checking whether the template folder {0} is in \"Deleted Items\"", e);
            }

            if (root != null) ERUtils.ReleaseCOM(root);
            if (parent != null) ERUtils.ReleaseCOM(parent);
            return oFolder;
        }


        private RDOFolder InitTemplateFolder_FindByName(string sFolderName)
        {
            RDOFolder root = null;
            RDOFolders folders = null;
            RDOFolder foldByName = null;

            try
            {
                root = (RDOFolder)m_rdoStore.IPMRootFolder;
                folders = (RDOFolders)root.Folders;
                foldByName = folders.Item(sFolderName);

            }
            catch { }
            finally
            {
                ERUtils.ReleaseCOM(folders); folders = null;
                ERUtils.ReleaseCOM(root); root = null;
            }
            // A folder with this name whose DefaultItemType isn't 0 (mail) can't hold templates.
            // An incompatible folder is an error, not "not found", so a second folder with the
            // same name is never created.
            if ((foldByName != null)
                &&
                (foldByName.DefaultItemType != 0)
               )
            {
                ERUtils.ReleaseCOM(foldByName);
                throw new TemplateErrorException(
                    string.Format(Globals.Lang["ERR_TEMPLATE_FOLDER_INCOMPATIBLE"], sFolderName),
                    null, sFolderName);
            }
            return foldByName;
        }
        private RDOFolder InitTemplateFolder_Create(string sFolderName)
        {
            RDOFolder root = null;
            RDOFolders folders = null;
            RDOFolder newFolder = null;

            try
            {
                root = (RDOFolder)m_rdoStore.IPMRootFolder;
                folders = (RDOFolders)root.Folders;
                // The folder is created with the Drafts type, so its items are mail items, which
                // the DefaultItemType check in InitTemplateFolder_FindByName expects.
                newFolder = folders.Add(sFolderName, rdoDefaultFolders.olFolderDrafts);
            }
            catch (Exception e)
            {
                throw new TemplateErrorException(
                    string.Format(Globals.Lang["ERR_TEMPLATE_UNABLE_TO_CREATE_FOLDER"], sFolderName), e
                    );
            }
            finally
            {
                ERUtils.ReleaseCOM(folders);
                ERUtils.ReleaseCOM(root);
            }
            if (newFolder == null)
            {
                throw new TemplateErrorException(
                    string.Format(Globals.Lang["ERR_TEMPLATE_UNABLE_TO_CREATE_FOLDER"], sFolderName)
                    );
            }

            if (settings != null)
            {
                // The IDs are saved right away, so a later failure still leaves settings pointing
                // at the folder that was just made.
                settings.FolderID.Value = newFolder.EntryID;
                settings.StoreID.Value = newFolder.StoreID;
            }
            return newFolder;
        }

        // This is for migrating the Templates, created by previous versions of Email Responder, to the new Templates folder.
        // Used to be Freebusy, but now we use E.R.
        private static void InitTemplateFolder_Migrate(RDOFolder fbFolder, RDOFolder erFolder)
        {
            RDOMail mail = null;
            RDOItems items = fbFolder.Items;
            int i = 0;
            mail = items.GetFirst();
            while (mail != null)
            {
                try
                {
                    // Moving an item while walking through GetFirst and GetNext can change the
                    // collection. The loop depends on GetNext still giving the following item
                    // after the move. The counter i is used only in the log message.
                    mail.Move(erFolder);
                }
                catch (Exception e)
                {
                    log.Warn(
                        string.Format("Unable to migrate (get) the item number {0} from the old Freebusy template folder. Ignoring.", i),
                        e);
                }
                ERUtils.ReleaseCOM(mail);
                mail = items.GetNext();
                i++;
            }
            ERUtils.ReleaseCOM(items);
        }
        // This method updates the conversationTopic of the RDO template mails to match their subjects
        private void InitTemplateFolder_UpdateConversationTopic(RDOFolder folder)
        {
            try
            {
                RDOMail mail = null;
                RDOItems items = folder.Items;
                for (int i = 1; i <= items.Count; i++)
                {
                    mail = items.Item(i);
                    // Only mails with no conversation topic are changed, and the topic is set to
                    // the subject.
                    if (mail.ConversationTopic == null || mail.ConversationTopic.Length == 0)
                    {
                        // since this property only gets saved on VirtualLists (don't ask why!) we must take
                        // additional steps to save it
                        mail.ConversationTopic = mail.Subject;
                        mail.Save();
                    }
                    ERUtils.ReleaseCOM(mail);
                    mail = null;
                }
                ERUtils.ReleaseCOM(items);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The only function that creates new OLTemplate instances.
        /// The function adds the template to appropriate dictionaries and initializes the status item
        /// There is no error handling in this function -- it's done by whoever is calling it
        /// </summary>
        OLTemplate CreateNewTemplate(FendeLio.Templates.Template template, StatusItem item)
        {
            OLTemplate olTemplate = new OLTemplate(this, null, template);
            olTemplate.Reset(ResetAction.DEFAULTS);
            if (item == null)
            {
                // With no status item, the template goes into the temporary dictionary. A template
                // is meant to be in only one of the two dictionaries at a time.
                tmpTemplatesByName.Add(olTemplate.Name, olTemplate);
            }
            else
            {
                olTemplate.StatusItem = item;
                item.Template = olTemplate;
                templatesByName.Add(olTemplate.Name, olTemplate);
            }
            return olTemplate;
        }

        public bool OpenTemplate(FendeLio.Templates.Template template, bool temporary, out string error)
        {
            OLTemplate olTemplate = null;
            string name = template.Name;
            error = null;
            // Opening something that isn't temporary needs a template that is already linked to a
            // status item. Nothing is created in that case.
            if (templatesByName.TryGetValue(name, out olTemplate))
            {
                // fall through on success (since we've successfully found a template in dictionary)
                if (temporary && !olTemplate.StatusItem.IsStandard())
                {
                    // ok, this template belongs to a custom item in "Status and Actions", but
                    // we are asked to open it as temporary -- lets downgrade it
                    // This is the most probable course of action from plugin.
                    if (!tmpTemplatesByName.ContainsKey(name))
                    {
                        log.DebugFormat("Downgrading template \"{0}\" from normal to temporary template", name);
                        tmpTemplatesByName.Add(name, olTemplate);
                    }
                    //even if not added(already inside, which is strange but possible), ok -- we guarantee that the template
                    // is there, in "temporary" dictionary;
                    templatesByName.Remove(name);
                }
            }
            else if (temporary)
            {
                // the template is not found in the dictionary of normal (i.e. statusitem attached) templates,
                // so, if we are asked to open it "temporarily" -- we must be sure it's in the temporary templates dictionary
                if (!tmpTemplatesByName.TryGetValue(name, out olTemplate))
                {
                    try
                    {
                        olTemplate = CreateNewTemplate(template, null);
                    }
                    catch (TemplateErrorException ex)
                    {
                        error = ex.Message;
                        log.Warn("Problem while creating a temporary template", ex);
                        if (olTemplate != null)
                            olTemplate.DisposeMail();
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }
            try
            {
                olTemplate.Open();
                return true;
            }
            catch (TemplateErrorException e)
            {
                error = string.Format(Globals.Lang["ERR_TEMPLATE_UNABLE_TO_OPEN"], olTemplate.Name);
                Globals.logError("OLTemplateStore.OpenTemplate", e);
                return false;
            }
            catch (Exception e)
            {
                error = e.ToString();
                Globals.logError("AddinApp.CH_OpenTemplate", e);
                return false;
            }
            finally
            {
                // The finally block disposes of the mail after every path, including a failed
                // Open, so mail handles are never held between calls.
                olTemplate.DisposeMail();
            }
        }
        public bool GetTemplateSubjectAndBodyAndID(FendeLio.Templates.Template template, bool temporary, out string sSubject, out string sBody, out string sEntryID, out string sStoreID)
        {
            OLTemplate olTemplate = null;
            string name = template.Name;
            string error = null;
            sSubject = "";
            sBody = "";
            sEntryID = "";
            sStoreID = "";
            if (templatesByName.TryGetValue(name, out olTemplate))
            {
                // fall through on success (since we've successfully found a template in dictionary)
                if (temporary && !olTemplate.StatusItem.IsStandard())
                {
                    // ok, this template belongs to a custom item in "Status and Actions", but
                    // we are asked to open it as temporary -- lets downgrade it
                    // This is the most probable course of action from plugin.
                    if (!tmpTemplatesByName.ContainsKey(name))
                    {
                        log.DebugFormat("Downgrading template \"{0}\" from normal to temporary template", name);
                        tmpTemplatesByName.Add(name, olTemplate);
                    }
                    //even if not added(already inside, which is strange but possible), ok -- we guarantee that the template
                    // is there, in "temporary" dictionary;
                    templatesByName.Remove(name);
                }
            }
            else if (temporary)
            {
                // the template is not found in the dictionary of normal (i.e. statusitem attached) templates,
                // so, if we are asked to open it "temporarily" -- we must be sure it's in the temporary templates dictionary
                if (!tmpTemplatesByName.TryGetValue(name, out olTemplate))
                {
                    try
                    {
                        olTemplate = CreateNewTemplate(template, null);
                    }
                    catch (TemplateErrorException ex)
                    {
                        error = ex.Message;
                        log.Warn("Problem while creating a temporary template", ex);
                        if (olTemplate != null)
                            olTemplate.DisposeMail();
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }
            try
            {
                return olTemplate.GetMailSubjectAndBodyAndID(out sSubject, out sBody, out sEntryID, out sStoreID);
            }
            catch (TemplateErrorException e)
            {
                error = string.Format(Globals.Lang["ERR_TEMPLATE_UNABLE_TO_OPEN"], olTemplate.Name);
                log.Warn(error, e);
                return false;
            }
            finally
            {
                olTemplate.DisposeMail();
            }
        }

        /// <summary>
        /// This function should be called when Email Responder engages in a session
        /// It takes all the User-defined templates from the Status and Actions object (the Statuses argument)
        /// and checks for Temporary Templates that might have been left after previous abrupt session enagement
        /// ends left leftover temporary templates, the purpose of which was to store created responses. Since
        /// Email Responder can't be sure whether these templates were created intentionally and by whom, that's
        /// why this function exists... It has to check the Statuses this way since in some cases temporary mails
        /// might have been created _after_ the Status object was created. Since the status object is mostly XML-based
        /// it was decided that synchronizing it to mails was cumbersome and potentially error-prone, since the status may
        /// me edited outside Email Responder. Therefore the design deliberately disagrees with Status object having any
        /// related information to templates.
        /// </summary>
        public void ProcessUsrDefTemplates(bool clearTempOnly)
        {
            // A note (KNOWN ISSUE): in this function we may merge userdef templates that were created before with temporary ones
            // since we run it at every ER engagement and therefore if a dev or a user
            // uses temporary mail (without deleting it), created as somethine like "Email Responder Temporary Template"
            // as a new user defined mail it will be merged with the new user defined temporary template as it's being
            // created by next ER engagement. Can we check that the just found template is not one of these - our temporary
            // templates? The thing is -- we could if we run this function BEFORE everything else, however in that case
            // our standard templates dont yet exist at the time this function is run,
            // and they might receive compromised timestamps, seriously messing up the logic.
            if (!clearTempOnly)
            {
                foreach (StatusItem item in statuses.GetUserItems()) // this is equivalent to foreach(statuses.Items)
                                                                     // yet more efficient when many standard items exists in statuses
                {
                    if (item.Template == null)
                    {
                        // If the status item doesn't have a template set, then there could be events:
                        // 1) We have a plain user-defined item (e.g. original) -- no such templates exist
                        //    (if they do - then its a bug, and specifically, this code won't fix it)
                        // 2) We have a reconfigured standard item (e.g. "not in the office")
                        //    - Then it may happen only if previously it was e.g. user-defined item/template, that
                        //      may have been left after a session, and therefore deliberately left as one, in case user
                        //      is editing it
                        // 3) We have an item ER was run against new status.xml file (original, or edited or created)
                        //    In that case
                        //     a) we may have an existing appropriately named temporary template that now
                        //        needs to become a COMPLETE template
                        //     b) We may not have any such temporary template
                        string name = item.Name;


                        OLTemplate olTemplate;
                        // A temporary template left over from a session becomes the permanent
                        // template of the user item with the same name.
                        if (tmpTemplatesByName.TryGetValue(name, out olTemplate))
                        {
                            // Yay! We found the temporary template for our item 
                            // With that string to cross we can now make it into a full-blown template that may persist long
                            log.DebugFormat("Temporary template for \"{0}\" FOUND", name);
                            
							if (templatesByName.ContainsKey(name))
                                log.WarnFormat("!!! BUG BUG. ProcessTemporaryTemplates() - the same template ({0}) exists in both temporary and normal templates dictionary !!!", name);
                            else
                            {
                                templatesByName.Add(name, olTemplate);

                                olTemplate.StatusItem = item;
                                item.Template = olTemplate;
                            }
                            tmpTemplatesByName.Remove(name);
                        }
                        else
                        {
                            if (!templatesByName.ContainsKey(name))
                            {
                                // at this point, nothing helps, so we create really standard templates for our nice item
                                log.DebugFormat("Temporary template for \"{0}\" NOT FOUND. Creating a new one", name);
                                // defaultUserDefTemplate is set only by InitializeTemplates, so
                                // that must run before this.
                                CreateNewTemplate(
                                    new FendeLio.Templates.Template(item.Name, item.Caption, defaultUserDefTemplate.Text),
                                    item
                                    ).DisposeMail();
                            }
                        }

                    }
                }
            }
            // Now just delete the leftover temporary templates...
            {
                int count = 0;
                log.Debug("ProcessTemporaryTemplates() - Deleting leftover temporary templates...");
                foreach (OLTemplate tmpl in tmpTemplatesByName.Values)
                {
                    try
                    {
                        // Removal of tempoary TEMPLATES is mandatory. Otherwise on a next ER engagement
                        // they will be "ressurrected" as complete templates, and may potentially mess up odering parameters
                        tmpl.Mail.RDO.Delete(0);
                        count++;
                    }
                    catch (Exception e)
                    {
                        log.Debug(string.Format("Unable to delete temporary template \"{0}\". Ignoring...", tmpl.Name), e);
                    }
                    finally
                    {
                        tmpl.DisposeMail();
                    }
                }
                tmpTemplatesByName.Clear();
                log.DebugFormat("ProcessTemporaryTemplates() - Deleted {0} leftover temporary templates.", count);
            }
        }

        public void DeleteTemplate(string name)
        {
            log.DebugFormat("Deleting template \"{0}\"...", name);
            OLTemplate olTemplate;
            if (templatesByName.TryGetValue(name, out olTemplate))
            {
                // Remove it from templates (in any case)
                templatesByName.Remove(name);
                if (olTemplate.StatusItem != null)
                    olTemplate.StatusItem = null;

                try
                {
                    // Events are switched off so that deleting the mail doesn't set off the
                    // restore handler, which would create the template again.
                    EventsEnabled = false; // We don't want to handle removed/changed template messages
                    olTemplate.RdoMail.Delete(0);
                }
                catch (Exception e)
                {
                    log.Warn("Exception while DeleteTemplate(). Ignoring....", e);
                    // what can we do? Just let it stay there
                }
                finally
                {
                    EventsEnabled = true;
                    olTemplate.DisposeMail();
                }
                log.DebugFormat("Template \"{0}\" DELETED", name);
            }
        }

        /// <summary>
        /// Searches for mail item in template folder that indicates that a template 
        /// by the name given exists already
        /// </summary>
        /// <param name="name">Template name</param>
        /// <returns>Reference to mail, or null if template wasn't found</returns>
        internal Outlook.MailItem FindTemplateMailItem(string name)
        {
            // The upper bound is the name plus the delimiter's first char plus the char after its
            // second one, so the range covers exactly the BillingInformation values that start
            // with name and the delimiter's first char and then any char up to the delimiter's
            // second one. If that second char has code 124, the bound uses code 125.
            int n = Convert.ToInt32(OLTemplate.DELIMITER[1]) + 1;
            string nextName = String.Format("{0}{1}{2}", name, OLTemplate.DELIMITER[0], (char)n);

            // Find returns the first match only. With several mails for the same name, which one
            // wins depends on the order Outlook gives.
            string strFilter = String.Format(
                "[MessageClass] = \"IPM.Note\" And [BillingInformation] >= \"{0}\" And [BillingInformation] < \"{1}\"",
                name, nextName);
            Outlook.MailItem olMailItem = null;

            log.DebugFormat("Seaching for the mail of the template \"{0}\": {1}", name, strFilter);
            Outlook.Items olItems = null;
            try
            {
                olItems = OlTemplateFolder.Items;
                olMailItem = olItems.Find(strFilter) as Outlook.MailItem;
            }
            catch (UnrecoverableFailureException)
            {
                ERUtils.ReleaseCOM(olMailItem);
                throw;
            }
            catch (Exception e)
            {
                log.Debug(string.Format("Unhandled exception while searching for template \"{0}\" mail item. Assuming not found...", name), e);
                ERUtils.ReleaseCOM(olMailItem);
                olMailItem = null;
            }
            finally
            {
                ERUtils.ReleaseCOM(olItems);
                olItems = null;
            }

            log.DebugFormat("The mail item {0}", (olMailItem == null) ? "was _NOT_ found" : "_WAS_ found");
            return olMailItem;
        }
        /// <summary>
        /// Ensures basic standard templates exist in our system. This is the only place where calls to
        /// UDPDATE the template storage are made, therefore if we ensure that standard templates
        /// are there - we don't bother adding them _updating_ manually anywhere else. At least for now.
        /// </summary>
        public int InitializeTemplates()
        {
            string STR_DEFAULT_USERDEF_NAME = "UserDef";
            int count = 0;
            foreach (FendeLio.Templates.Template dTemplate in defaultTemplates)
            {
                bool bFailure = false;
                log.DebugFormat("Initializing template \"{0}\"...", dTemplate.Name);
                // The UserDef entry is only a model for user templates and gets no mail of its
                // own. Without it, setup fails below.
                if (dTemplate.Name.Equals(STR_DEFAULT_USERDEF_NAME))
                {
                    defaultUserDefTemplate = dTemplate;
                    continue;
                }
                Outlook.MailItem olMailItem = null;
                OLTemplate olTemplate = null;
                try
                {
                    olMailItem = FindTemplateMailItem(dTemplate.Name);
                    olTemplate = new OLTemplate(this, olMailItem, dTemplate);
                    olTemplate.Reset();
                    count++;
                }
                catch (TemplateErrorException)
                {
                    bFailure = true;
                }
                finally
                {
                    if (olTemplate != null) olTemplate.DisposeMail();
                }

                StatusItem item = statuses.FindItem(dTemplate.Name);
                if (item == null)
                {
                    log.WarnFormat("!!! Weird, status item was not found for the standard template \"{0}\"", dTemplate.Name);
                }
                else if (bFailure)
                {
                    // A standard template that fails is turned off on its status item, not
                    // dropped. It is still added to the dictionary if its object was built.
                    item.Enabled = false;
                    item.Template = null;
                }
                else
                {
                    olTemplate.StatusItem = item;
                    item.Template = olTemplate;
                }

                if (olTemplate != null)
                {
                    try
                    {
                        templatesByName.Add(dTemplate.Name, olTemplate);
                    }
                    catch (ArgumentException e)
                    {
                        // A duplicate name is treated as a broken configuration. The folder is
                        // released and the dictionary is emptied before the exception is thrown.
                        Dispose(true);
                        templatesByName.Clear();
                        throw new UnrecoverableFailureException(
                        string.Format(Globals.Lang["ERR_TEMPLATE_DUPLICATE_NAME"], dTemplate.Name), e);
                    }
                }
            }
            if (defaultUserDefTemplate == null)
            {
                Dispose(true);
                templatesByName.Clear();
                throw new UnrecoverableFailureException(Globals.Lang["ERR_TEMPLATE_CONFIG_ERROR"]);
            }
            // Now lets process the rest of the status items, i.e. ours.
            // Since all standard items do have templates (at least they should!)
            // we can save plenty of processing, if we just get the user items and process the rest
            foreach (StatusItem item in statuses.GetUserItems()) // this is equivalent to foreach(statuses.Items)
                                                            // yet more efficient when many standard items exists in statuses
            {
                Outlook.MailItem olMailItem = null;
                OLTemplate olTemplate = null;
                try
                {
                    olMailItem = FindTemplateMailItem(item.Name);

                    // A user item gets the UserDef text, and also the UserDef title when it has no
                    // caption of its own.
                    olTemplate = new OLTemplate(this, olMailItem, item.Name,
                        string.IsNullOrEmpty(item.Caption)? defaultUserDefTemplate.Title : item.Caption,
                        defaultUserDefTemplate.Text);
                    olTemplate.Reset();
                    olTemplate.StatusItem = item;
                    item.Template = olTemplate;
                    count++;
                }
                catch (TemplateErrorException)
                {
                    item.Enabled = false;
                    item.Template = null;
                }
                finally
                {
                    if (olTemplate != null) olTemplate.DisposeMail();
                }

                if (olTemplate != null)
                {
                    try
                    {
                        templatesByName.Add(item.Name, olTemplate);
                    }
                    catch (ArgumentException e)
                    {
                        Dispose(true);
                        templatesByName.Clear();
                        throw new UnrecoverableFailureException(
                        string.Format(Globals.Lang["ERR_TEMPLATE_DUPLICATE_NAME"], item.Name), e);
                    }
                }
            }
            return count;
        }

        public void ResetStandardTemplates()
        {
            log.Debug("ResetToDefaults() - resetting standard templates");
            lock (statuses)
            {
                foreach (StatusItem item in statuses.GetStandardItems())
                {
                    // MANUAL_OFFICE items are left out on purpose, so their templates keep what
                    // the user changed.
                    if (item.IsStandard() && (item.Type != StatusItemType.MANUAL_OFFICE))
                    {
                        if (item.Template != null)
                            (item.Template as OLTemplate).Reset(ResetAction.DEFAULTS);
                        else
                            log.Debug("!! BUG !! Template of the standard item is null!!");
                    }
                }
            }
            log.Debug("ResetToDefaults() - resetting standard templates");
        }

        public override string ToString()
        {
            if (templatesByName == null || templatesByName.Count == 0)
                return "No templates found";

            StringBuilder sb = new StringBuilder(30 + templatesByName.Count * 50);
            sb.Append("The following templates were found\n");
            foreach (KeyValuePair<string, OLTemplate> kvp in templatesByName)
            {
                sb.Append(kvp.ToString());
                sb.Append("\n");
            }
            return sb.ToString();
        }
        public FendeLio.Templates.Template GetTemplate(string name)
        {
            OLTemplate olTemplate;
            if (!templatesByName.TryGetValue(name, out olTemplate)) return null;
            return olTemplate;
        }
        public FendeLio.Templates.Template GetTemplate(StatusItem item)
        {
            return GetTemplate(item.Name);
        }
        // This is used when E.R. receives a QuitSession message -- we must release all resources
        // necessary for the application to close
        public void Dispose(bool templFolderOnly)
        {
            log.DebugFormat("Disposing OLTemplateStore... (templFolderOnly={0})", templFolderOnly.ToString());

            try
            {
                if (onTemplateChange != null)
                {
                    if (olTemplateFolderItems != null)
                        olTemplateFolderItems.ItemChange -= onTemplateChange;
                    ERUtils.ReleaseCOM(onTemplateChange);
                    onTemplateChange = null;
                }
                if (onTemplateRemove != null)
                {
                    if (olTemplateFolderItems != null)
                        olTemplateFolderItems.ItemRemove -= onTemplateRemove;
                    ERUtils.ReleaseCOM(onTemplateRemove);
                    onTemplateRemove = null;
                }
                if (onFolderDeleted != null)
                {
                    if (rdoTemplFolder != null)
                        rdoTemplFolder.OnDeleted -= onFolderDeleted;
                    ERUtils.ReleaseCOM(onFolderDeleted);
                    onFolderDeleted = null;
                }

                ERUtils.ReleaseCOM(rdoTemplFolder); rdoTemplFolder = null;
                ERUtils.ReleaseCOM(olTemplateFolderItems); olTemplateFolderItems = null;
                ERUtils.ReleaseCOM(olTemplFolder); olTemplFolder = null;
                if (!templFolderOnly)
                {
                    ERUtils.ReleaseCOM(m_rdoStore); m_rdoStore = null;
                }

                if (templatesByName != null && templatesByName.Count > 0)
                {
                    foreach (KeyValuePair<string, OLTemplate> kvp in templatesByName)
                    {
                        kvp.Value.DisposeMail();
                    }
                    // With templFolderOnly, the dictionary keeps its entries, so the templates can
                    // be rebuilt after the folder is set up again.
                    if (!templFolderOnly)
                        templatesByName.Clear();
                }
            }
            catch (Exception e)
            {
                log.Debug("Exception thrown while releasing template store resources. Ignoring...", e);
            }
        }

        public void Dispose()
        {
            Dispose(false);
        }

        // Restoration of removed or changed templates function
        // Is used in event handlers and should not cause application Exit, so it returns
        // a negative value in case of an unrecoverable failure ...
        public int RestoreRemovedTemplates()
        {
            int changedCount = 0;
            bool unrecoverable = false;
            foreach (KeyValuePair<string, OLTemplate> entry in templatesByName)
            {
                OLTemplate tl = entry.Value;
                try
                {
                    if (!tl.IsMailDisposed())
                    {
                        log.WarnFormat("BUG BUG BUG! Undisposed mail of the template \"{0}\" detected while handling template removal event", tl.Name);
                        tl.DisposeMail();
                    }
                    // Reset also reconnects the template to its RDO mail. The finally block
                    // disposes of that mail again, so no template keeps a mail open after this
                    // loop.
                    if (tl.Reset() != ResetAction.NONE) // also at this point the template creates all the necessary RDO connections
                        changedCount++;
                }
                catch (TemplateErrorException e)
                {
                    log.Debug("TemplateErrorException while processing OnTemplateRemove()");
                    if (showOutOfSyncError)
                    {
                        log.Error(Globals.Lang["ERR_TEMPLATE_OUT_OF_SYNC_WITH_OUTLOOK"]
                            + "\n\nCause of the failure is shown below:\n\n" +
                            e.Message, e
                            );
                        showOutOfSyncError = false;
                    }
                    unrecoverable = true;
                }
                catch (UnrecoverableFailureException ex)
                {
                    // Only the template folder objects are released here, and m_rdoStore is kept.
                    // The loop stops because the folder references are gone now.
                    Dispose(true); //only templates, because we can't be sure whether the store RDOObject is unrecoverable or not.
                    log.Fatal(ex.Message, ex);
                    AddinApp.Instance.SetAppState(ex);
                    unrecoverable = true;
                    break;
                }
                finally
                {
                    tl.DisposeMail();
                }
            }
            if (!unrecoverable)
            {
                return changedCount;
            }
            else // otherwise return a negative value from event handler
            {
                // A failure is always negative: -changedCount if some templates were reset before
                // it, else -1. So 3 resets and then a failure give -3, and a failure with no
                // resets gives -1, never 0.
                return changedCount != 0 ? -changedCount : -1;
            }
        }

        internal bool EventsEnabled
        {
            get { return eventsEnabled; }
            set { eventsEnabled = value; }
        }
        void OnTemplateRemove()
        {
            if (!eventsEnabled) return;
            log.Debug("Handling \"Template removed from the template folder event\"");
            int replaced = RestoreRemovedTemplates();
            log.DebugFormat("FINISHED handling template removal event. {0} template(s) were reset", replaced);
        }
        void OnTemplateChange(object item)
        {
            if (!eventsEnabled) return;
            log.Debug("Received that the template has changed");

            Outlook.MailItem mailitem = null;
            try
            {
                // Items that are not mail items, such as posts, are ignored without a message.
                mailitem = (Outlook.MailItem)item;
            }
            catch { return; }
            OLTemplate olTemplate = null;
            try
            {
                // A mail that doesn't look like a template gives null and is released at once.
                // Only mails of known templates are synced again.
                string name = OLTemplate.TemplateInfoFromMailItem(mailitem);
                if (name != null)
                {
                    if (!templatesByName.TryGetValue(name, out olTemplate))
                        olTemplate = null;
                }
                else
                {
                    ERUtils.ReleaseCOM(mailitem);
                    mailitem = null;
                }
                if (olTemplate != null)
                {
                    olTemplate.Reset(ResetAction.SYNC_WITH_OL);
                }
                else
                {
                    log.Warn("Event indicates that the template has changed, but it could not be found in our store. It's probably an unrelated mail just dropped to the template folder by the user");
                }
            }
            catch (TemplateErrorException e)
            {
                log.Debug("TemplateErrorException while processing OnTemplateChange()");
                if (showOutOfSyncError)
                {
                    log.Error(Globals.Lang["ERR_TEMPLATE_OUT_OF_SYNC_WITH_OUTLOOK"]
                        + "\n\nCause of the failure is shown below:\n\n" +
                        e.Message, e
                        );
                    showOutOfSyncError = false;
                }
                //nothing we can do here, except drop the exception
            }
            catch (UnrecoverableFailureException ex)
            {
                Dispose(true); //only templates, because we can't be sure whether the store RDOObject is unrecoverable or not.
                log.Fatal(ex.Message, ex);
                AddinApp.Instance.SetAppState(ex);
            }
            finally
            {
                if (olTemplate != null)
                {
                    olTemplate.DisposeMail();
                    olTemplate = null; // for good measure
                }
                if (mailitem != null)
                {
                    ERUtils.ReleaseCOM(mailitem);
                    mailitem = null;
                }
            }
        }

        void OnFolderDeleted()
        {
            if (!eventsEnabled) return;
            RDOFolder aFolder;

            try
            {
                aFolder = AddinApp.Instance.RdoSession.GetFolderFromID(
                    settings.FolderID.Value,
                    !string.IsNullOrEmpty(settings.StoreID.Value) ? settings.StoreID.Value : ERUtils.COMMissingArg,
                    ERUtils.COMMissingArg
                    );
            }
            catch (Exception) { aFolder = null; }

            // OnDeleted can also fire for changes inside the folder. The folder is set up again
            // only when the saved ID no longer resolves.
            if (aFolder == null)
            {
                log.Debug("OnFolderDeleted() event fired. And detected that our template folder is gone");
                // Great, now we are in a bind, because the folder
                // was deleted on the server, and there's no indication 
                // whether all of our templates are gone, so this is weird, but
                // lets first figure out where to place the new folder...
                try
                {
                    InitTemplateFolder(true);
                    // A negative result means some templates couldn't be restored. The "restored"
                    // message is shown only when all of them were.
                    if (RestoreRemovedTemplates() >= 0)
                    {
                        log.Error(Globals.Lang["ERR_TEMPLATE_FOLDER_DELETED_AND_RESTORED"]);
                    }

                    try
                    {
                        AddinApp.Instance.CH_OpenTemplateFolder();
                    }
                    catch
                    {
                        log.Warn("Unable to open template folder. Ignoring...");
                    }
                }
                catch (Exception e)
                {
                    Dispose(true);
                    AddinApp.Instance.SetAppState(e);
                    log.Fatal(Globals.Lang["ERR_TEMPLATE_FOLDER_DELETED_FAILURE"], e);
                }
            }
        }
    }
}

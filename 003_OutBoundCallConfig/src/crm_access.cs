/*
 * Reads CRM metadata and saved views and turns them into plain objects of the entity,
 * entityattributes, picklist and savedquery_list classes, with every value stored as a string. The
 * constructor builds crmCommunicator from registry-based InitParameters. The entities and
 * entityattributes methods query CRM through that communicator, while savedquery talks to the CRM
 * web service directly with the current Windows credentials. Each step can be traced through
 * f_debug, which appends timestamped lines to install.log under installdir. The first f_debug call
 * also fills installdir, so it must run before GetProvider reads that field. The entityattributes
 * method expands lookup-type attributes one level deep by fetching the metadata of each related
 * entity.
 */
using System;
using System.Net;
using System.Web.Services.Protocols;
using System.Web.Services;
using System.Collections;

//CRMInterface
using ALVORIA.CrmDataProvider;
using System.Windows.Forms;
using ALVORIA.TI.TAPI2CallOut.Controller;

namespace OutBoundCallConfig
{
    /// <summary>
    /// CRM-Kommunikation mit Webservice.
    /// </summary>
    public class crm_access
    {
        /// <summary>
        /// Read only by the constructor: when it is false at construction, crmCommunicator stays
        /// null and entities and entityattributes cannot reach CRM. Because the field is static, a
        /// change affects every crm_access created afterwards.
        /// </summary>
        public static bool useInterfaceCommunicator = true;

        /// <summary>
        /// On first use this fills installdir from the registryroot resource; for a resource value
        /// X it gives c:\Programme\X\Telephone Integration for MS CRM 3\setup. It then appends the
        /// text to the existing log without recreating it.
        /// </summary>
        public void f_debug(string as_text)
        {
            if (installdir == "")
            {
                installdir = @"c:\Programme\" + RessourceController.GetRessourceString("registryroot") + @"\Telephone Integration for MS CRM 3\setup";
            }
            f_debug(as_text, false);
        }

        /// <summary>
        /// With ab_create true the log is started over in Create mode; otherwise the text is
        /// appended. Any exception, such as a missing directory or a locked file, is swallowed, so
        /// logging never interrupts the caller.
        /// </summary>
        public void f_debug(string as_text, bool ab_create)
        {
            // oeffne Datei im Installdir
            try
            {
                System.IO.FileStream fs = null;
                if (ab_create)
                {
                    System.IO.File.Delete("install.log");
                    fs = new System.IO.FileStream(installdir + @"\install.log", System.IO.FileMode.Create);
                }
                else
                {
                    fs = new System.IO.FileStream(installdir + @"\install.log", System.IO.FileMode.Append);
                }
                System.Byte[] m_b;
                System.DateTime dt = System.DateTime.Now;
                // Each entry is CRLF, the current local time, a tab and the text, so every call
                // starts on a new line of the log.
                m_b = new System.Text.UTF8Encoding(true).GetBytes("\r\n" + dt.ToString() + "\t" + as_text);
                fs.Write(m_b, 0, m_b.Length);
                fs.Close();
            }
            catch
            {
            };
        }


        /// <summary>
        /// Empty until the first f_debug(string) call sets it. Both the log path and the
        /// GetProvider call in the constructor depend on it.
        /// </summary>
        public string installdir = "";
        /// <summary>
        /// The metadata provider shared by entities and entityattributes. It stays null unless the
        /// constructor's branch runs.
        /// </summary>
        public ALVORIA.CrmDataProvider.Interfaces.ICrmCommunication crmCommunicator = null;
        /// <summary>
        /// The first f_debug call here is what sets installdir, so the numbered trace calls must
        /// stay ahead of GetProvider, which is handed that directory.
        /// </summary>
        public crm_access()
        {

            if (useInterfaceCommunicator)
            {
                f_debug("crm_access 1");
                ALVORIA.CrmDataProvider.Helper.InitParameters parameters = null;
                f_debug("crm_access 2");
                /* Initialisierungsobjekt prüfen setzen ggf. erstellen */
                parameters = new ALVORIA.CrmDataProvider.Helper.InitParameters(@"Software\" + RessourceController.GetRessourceString("registryroot") + @"\OutBoundCall");
                // Settings come from the OutBoundCall key under the registryroot path, and the
                // provider is asked to retry when its connection fails.
                parameters.RetryOnConnectionFailed = true;
                f_debug("crm_access 5");

                /* Communicator initialisieren*/
                crmCommunicator = null;
                String ls_IntranetDeployment = "true";
                if (ls_IntranetDeployment.ToLower() == "true")
                {
                    f_debug("crm_access 6");
                    // The provider is created with the install directory; this branch is the one
                    // taken, because the deployment flag above is always "true".
                    crmCommunicator = ALVORIA.CrmDataProvider.CrmCommunication.GetProvider(parameters, installdir);
                }
                else
                {
                    f_debug("crm_access 7");
                    crmCommunicator = ALVORIA.CrmDataProvider.CrmCommunication.GetProvider(parameters);
                }
            }

        }

        public string test()
        {
            return "TEST";
        }

        /// <summary>
        /// Liste aller Entities.
        /// </summary>
        /// /// <returns></returns>
        public ArrayList entities(bool lb_showall)
        {
            // Fetches all metadata in one call and keeps only customizable entities unless
            // lb_showall is true. A non-customizable entity is dropped when lb_showall is false
            // and kept when it is true. A retrieval failure is logged and rethrown.
            f_debug("CRMACCESS - entities -  retrieve Metadataflags.All");
            CrmDataProvider.CRMMetaData.Metadata metaData = null;

            try
            {
                /* CRM Metadaten abrufen */
                metaData = (CrmDataProvider.CRMMetaData.Metadata)crmCommunicator.RetrieveMetadata(CrmDataProvider.CRMMetaData.MetadataFlags.All);
            }
            catch (Exception)
            {
                // Logged, then handed on, so the caller reports the failure itself.
                f_debug("Error retrieving Entities! - ");
                throw;
            }
            f_debug("CRMACCESS - entities -  retrieve OK");
            // Result order follows metaData.Entities. Numeric and boolean fields become strings
            // such as "True", and each entity's l_entityattributes stays an empty list here.
            ArrayList lar = new ArrayList();
            foreach (CrmDataProvider.CRMMetaData.EntityMetadata entity in metaData.Entities)
            {
                //Anzeige Filter
                if (entity.IsCustomizable || lb_showall)
                {
                    entity lr_entity = new entity();
                    lr_entity.Name = entity.Name;
                    lr_entity.ObjectTypeCode = entity.ObjectTypeCode.ToString();
                    lr_entity.Displayname = entity.DisplayName;
                    lr_entity.IsCustomEntity = entity.IsCustomEntity.ToString();
                    lr_entity.IsCustomizable = entity.IsCustomizable.ToString();
                    lr_entity.PrimaryField = entity.PrimaryField;
                    lr_entity.PrimaryKey = entity.PrimaryKey;
                    lr_entity.ReportViewName = entity.ReportViewName;
                    lr_entity.DisplayCollectionName = entity.DisplayCollectionName;
                    lar.Add(lr_entity);
                }
            }
            // Returns an empty list when no entity passes the filter.
            return lar;

        }

        /// <summary>
        /// Liste der gespeicherten Suchen.
        /// </summary>
        /// <returns></returns>
        public ArrayList savedquery()
        {
            //Create a WebService instance
            CrmDataProvider.CrmService.CrmService objService = new CrmDataProvider.CrmService.CrmService();
            // Unlike the other queries, this goes straight to the web service with the logged-on
            // user's Windows credentials instead of through crmCommunicator.
            objService.Credentials = System.Net.CredentialCache.DefaultCredentials;

            //Create ColumnSet for all fields required from the result set.
            CrmDataProvider.CrmService.ColumnSet columns = new CrmDataProvider.CrmService.ColumnSet();
            // Only the name and the layout XML are requested, which are the two values copied into
            // each savedquery_list below.
            columns.Attributes = new String[] { "name", "layoutxml" };

            //Create your QueryExpression object and initialize it with your query.
            CrmDataProvider.CrmService.ConditionExpression condition1 = new CrmDataProvider.CrmService.ConditionExpression();
            condition1.AttributeName = "returnedtypecode";
            condition1.Operator = CrmDataProvider.CrmService.ConditionOperator.Equal;
            condition1.Values = new String[] { "2" };//2 means view for contacts                

            CrmDataProvider.CrmService.ConditionExpression condition2 = new CrmDataProvider.CrmService.ConditionExpression();
            condition2.AttributeName = "organizationid";
            condition2.Operator = CrmDataProvider.CrmService.ConditionOperator.Equal;
            condition2.Values = new String[] { "Microsoft CRM" };

            CrmDataProvider.CrmService.ConditionExpression condition3 = new CrmDataProvider.CrmService.ConditionExpression();
            condition3.AttributeName = "isdefault";
            condition3.Operator = CrmDataProvider.CrmService.ConditionOperator.Equal;
            condition3.Values = new String[] { "1" }; //in order that the view appear in the dropdown view list

            CrmDataProvider.CrmService.ConditionExpression condition4 = new CrmDataProvider.CrmService.ConditionExpression();
            condition4.AttributeName = "querytype";
            condition4.Operator = CrmDataProvider.CrmService.ConditionOperator.Equal;
            condition4.Values = new String[] { "2" }; //in order that the view appear in the dropdown view list

            CrmDataProvider.CrmService.FilterExpression filter1 = new CrmDataProvider.CrmService.FilterExpression();
            filter1.FilterOperator = CrmDataProvider.CrmService.LogicalOperator.And;
            // The three conditions are joined with AND, so a view is returned only if
            // returnedtypecode, isdefault and querytype all match.
            filter1.Conditions = new CrmDataProvider.CrmService.ConditionExpression[] { condition1, condition3, condition4 };

            CrmDataProvider.CrmService.QueryExpression viewQuery = new CrmDataProvider.CrmService.QueryExpression();
            viewQuery.EntityName = CrmDataProvider.CrmService.EntityName.savedquery.ToString();
            viewQuery.ColumnSet = columns;
            viewQuery.Criteria = filter1;

            //Retrieve the result using RetrieveMultiple message.
            CrmDataProvider.CrmService.BusinessEntityCollection viewResults = objService.RetrieveMultiple(viewQuery);

            ArrayList a = new ArrayList();

            foreach (CrmDataProvider.CrmService.BusinessEntity view in viewResults.BusinessEntities)
            {
                // The cast relies on every result being a savedquery, since that is the queried
                // entity; any other type would throw InvalidCastException.
                CrmDataProvider.CrmService.savedquery viewList = (CrmDataProvider.CrmService.savedquery)view;

                savedquery_list sq = new savedquery_list();
                sq.LayoutXML = viewList.layoutxml;
                sq.Name = viewList.name;
                a.Add(sq);
            }
            // Returns an empty list when no view matches. A failing web service call is not caught
            // here and reaches the caller.
            return a;

        }



        /// <summary>
        /// Liste der Attribute einer gewaehlen Entity.
        /// </summary>
        /// /// <param name="a_entity"></param>
        /// <returns></returns>
        public ArrayList entityattributes(string a_entity)
        {

            /* CRM Metadaten abrufen */
            CrmDataProvider.CRMMetaData.EntityMetadata entityAttributes = (CrmDataProvider.CRMMetaData.EntityMetadata)crmCommunicator.RetrieveEntityMetadata(a_entity, CrmDataProvider.CRMMetaData.EntityFlags.Attributes);

            // Builds one entityattributes object per attribute of a_entity, in metadata order,
            // copying each flag as a string. It then adds option lists for picklist, state and
            // status attributes. For lookup, customer and owner attributes it also adds the
            // related entities with their attributes.
            ArrayList lar = new ArrayList();

            for (int i = 0; i < entityAttributes.Attributes.Length; i++)
            {
                CrmDataProvider.CRMMetaData.AttributeMetadata attribute = entityAttributes.Attributes[i];

                entityattributes la_entityattributes = new entityattributes();

                //Attribute
                la_entityattributes.Name = attribute.Name;
                la_entityattributes.DisplayName = attribute.DisplayName;
                // Description and DefaultValue are copied only when present, so otherwise they
                // stay null.
                if (attribute.Description != null)
                {
                    la_entityattributes.Description = attribute.Description;
                }
                la_entityattributes.Type = attribute.Type.ToString();
                la_entityattributes.DisplayMask = attribute.DisplayMask.ToString();
                la_entityattributes.IsCustomField = attribute.IsCustomField.ToString();
                la_entityattributes.RequiredLevel = attribute.RequiredLevel.ToString();
                la_entityattributes.ValidForCreate = attribute.ValidForCreate.ToString();
                la_entityattributes.ValidForRead = attribute.ValidForRead.ToString();
                la_entityattributes.ValidForUpdate = attribute.ValidForUpdate.ToString();
                la_entityattributes.EntityName = entityAttributes.Name;

                //DefaultValue
                if (attribute.DefaultValue != null)
                {
                    la_entityattributes.DefaultValue = attribute.DefaultValue.ToString();
                }

                //Picklists
                if (attribute.GetType() == typeof(CrmDataProvider.CRMMetaData.PicklistAttributeMetadata))
                {
                    // GetType equality matches only exactly this metadata class, not types derived
                    // from it. Plain picklist options carry just a description and a value.
                    CrmDataProvider.CRMMetaData.PicklistAttributeMetadata current = (CrmDataProvider.CRMMetaData.PicklistAttributeMetadata)attribute;
                    for (int k = 0; k < current.Options.Length; k++)
                    {
                        picklist item = new picklist();
                        item.Description = current.Options[k].Description.ToString();
                        item.OptionValue = current.Options[k].OptionValue.ToString();
                        la_entityattributes.l_picklist.Add(item);
                    }
                }
                //Statuslist
                if (attribute.GetType() == typeof(CrmDataProvider.CRMMetaData.StateAttributeMetadata))
                {
                    // State options also record DefaultStatus, and status options below record
                    // their State. All three kinds end up in the same l_picklist.
                    CrmDataProvider.CRMMetaData.StateAttributeMetadata current = (CrmDataProvider.CRMMetaData.StateAttributeMetadata)attribute;
                    for (int k = 0; k < current.Options.Length; k++)
                    {
                        picklist item = new picklist();
                        item.Description = current.Options[k].Description.ToString();
                        item.OptionValue = current.Options[k].OptionValue.ToString();
                        item.DefaultStatus = current.Options[k].DefaultStatus.ToString();
                        la_entityattributes.l_picklist.Add(item);
                    }
                }
                //Statuslist
                if (attribute.GetType() == typeof(CrmDataProvider.CRMMetaData.StatusAttributeMetadata))
                {
                    CrmDataProvider.CRMMetaData.StatusAttributeMetadata current = (CrmDataProvider.CRMMetaData.StatusAttributeMetadata)attribute;
                    for (int k = 0; k < current.Options.Length; k++)
                    {
                        picklist item = new picklist();
                        item.Description = current.Options[k].Description.ToString();
                        item.OptionValue = current.Options[k].OptionValue.ToString();
                        item.State = current.Options[k].State.ToString();
                        la_entityattributes.l_picklist.Add(item);
                    }
                }

                // Beschriftungen fuer foreign-key auslesen
                if (attribute.Type.ToString().ToLower() == "lookup" || attribute.Type.ToString().ToLower() == "customer" || attribute.Type.ToString().ToLower() == "owner")
                {
                    //Metadaten des Entity nach verbundenen Entities durchsuchen. 
                    string[] ls_rel_entity = new string[100];
                    // Parallel arrays of up to 100 referenced entity and attribute names, filled
                    // in step with li_rel_cnt. ar_referencingattribute holds the fixed names used
                    // for the owner and parentcustomerid cases.
                    string[] ls_rel_attribute = new string[100];
                    string[] ar_referencingattribute = new string[3];
                    int li_rel_cnt = 0;
                    bool lb_ok = false;

                    // Sonderfall Owner
                    if (attribute.Type.ToString().ToLower() == "owner")
                    {
                        // An owner attribute is resolved through the owninguser relationship
                        // instead of its own name.
                        ar_referencingattribute[0] = "owninguser";
                        lb_ok = true;
                    }
                    // Sonderfall parentcustomer
                    if (attribute.Name.ToLower() == "parentcustomerid")
                    {
                        // parentcustomerid can point to an account or a contact, so both
                        // relationships are collected. This also overwrites slot 0 if the
                        // attribute is of owner type.
                        ar_referencingattribute[0] = "accountid";
                        ar_referencingattribute[1] = "parentcontactid";
                        lb_ok = true;
                    }

                    if (lb_ok)
                    {
                        li_rel_cnt = 0;
                        // GetUpperBound(0) of the three-slot array is 2, so j covers slots 0 and 1
                        // only. For parentcustomerid, a relationship whose lowercased referencing
                        // attribute is accountid or parentcontactid is counted. For owner, slot 1
                        // is null and never matches.
                        for (int j = 0; j < ar_referencingattribute.GetUpperBound(0); j++)
                        {
                            if (ar_referencingattribute != null)
                            {
                                for (int k = 0; k <= entityAttributes.ReferencesFrom.GetUpperBound(0); k++)
                                {
                                    CrmDataProvider.CRMMetaData.RelationshipMetadata relationship = entityAttributes.ReferencesFrom[k];
                                    if ((relationship.ReferencingAttribute.ToString().ToLower() == ar_referencingattribute[j]))
                                    {
                                        ls_rel_entity[li_rel_cnt] = relationship.ReferencedEntity.ToString();
                                        ls_rel_attribute[li_rel_cnt] = relationship.ReferencedAttribute.ToString();
                                        li_rel_cnt = li_rel_cnt + 1;
                                    };
                                }
                            }
                        }
                    }
                    else
                    {
                        li_rel_cnt = 0;
                        // The general case compares ReferencingAttribute with the attribute name
                        // exactly, including case, unlike the lowercased special cases above.
                        for (int k = 0; k <= entityAttributes.ReferencesFrom.GetUpperBound(0); k++)
                        {
                            CrmDataProvider.CRMMetaData.RelationshipMetadata relationship = entityAttributes.ReferencesFrom[k];
                            if ((relationship.ReferencingAttribute.ToString() == attribute.Name.ToString()))
                            {
                                ls_rel_entity[li_rel_cnt] = relationship.ReferencedEntity.ToString();
                                ls_rel_attribute[li_rel_cnt] = relationship.ReferencedAttribute.ToString();
                                li_rel_cnt = li_rel_cnt + 1;
                            };
                        }
                    }

                    // An empty first slot means no relationship matched.
                    if (ls_rel_entity[0] != null)
                    {
                        for (int i2 = 0; i2 < li_rel_cnt; i2++)
                        {

                            // Makes one extra metadata call per related entity. Its attributes are
                            // copied like the outer ones, but without DisplayMask and without
                            // following their own lookups, so the result stays one level deep.
                            CrmDataProvider.CRMMetaData.EntityMetadata entityAttributes2 = (CrmDataProvider.CRMMetaData.EntityMetadata)crmCommunicator.RetrieveEntityMetadata(
                                ls_rel_entity[i2]
                                , CrmDataProvider.CRMMetaData.EntityFlags.Attributes);

                            // The related entity collects the copied attributes in
                            // l_entityattributes and is then attached to the outer attribute's
                            // l_entity list.
                            entity la_entity = new entity();
                            la_entity.Name = entityAttributes2.Name;
                            la_entity.Displayname = entityAttributes2.DisplayName;

                            for (int i3 = 0; i3 < entityAttributes2.Attributes.Length; i3++)
                            {

                                CrmDataProvider.CRMMetaData.AttributeMetadata attribute2 = entityAttributes2.Attributes[i3];

                                entityattributes la_entityattributes2 = new entityattributes();

                                //Attribute
                                la_entityattributes2.Name = attribute2.Name;
                                la_entityattributes2.DisplayName = attribute2.DisplayName;
                                if (attribute2.Description != null)
                                {
                                    la_entityattributes2.Description = attribute2.Description;
                                }
                                la_entityattributes2.Type = attribute2.Type.ToString();
                                la_entityattributes2.IsCustomField = attribute2.IsCustomField.ToString();
                                la_entityattributes2.RequiredLevel = attribute2.RequiredLevel.ToString();
                                la_entityattributes2.ValidForCreate = attribute2.ValidForCreate.ToString();
                                la_entityattributes2.ValidForRead = attribute2.ValidForRead.ToString();
                                la_entityattributes2.ValidForUpdate = attribute2.ValidForUpdate.ToString();
                                la_entityattributes2.EntityName = entityAttributes2.Name;

                                //DefaultValue
                                if (attribute2.DefaultValue != null)
                                {
                                    la_entityattributes2.DefaultValue = attribute2.DefaultValue.ToString();
                                }

                                //Picklists
                                if (attribute2.GetType() == typeof(CrmDataProvider.CRMMetaData.PicklistAttributeMetadata))
                                {
                                    CrmDataProvider.CRMMetaData.PicklistAttributeMetadata current = (CrmDataProvider.CRMMetaData.PicklistAttributeMetadata)attribute2;
                                    for (int k = 0; k < current.Options.Length; k++)
                                    {
                                        picklist item = new picklist();
                                        item.Description = current.Options[k].Description.ToString();
                                        item.OptionValue = current.Options[k].OptionValue.ToString();
                                        la_entityattributes2.l_picklist.Add(item);
                                    }
                                }
                                //Statuslist
                                if (attribute2.GetType() == typeof(CrmDataProvider.CRMMetaData.StateAttributeMetadata))
                                {
                                    CrmDataProvider.CRMMetaData.StateAttributeMetadata current = (CrmDataProvider.CRMMetaData.StateAttributeMetadata)attribute2;
                                    for (int k = 0; k < current.Options.Length; k++)
                                    {
                                        picklist item = new picklist();
                                        item.Description = current.Options[k].Description.ToString();
                                        item.OptionValue = current.Options[k].OptionValue.ToString();
                                        item.DefaultStatus = current.Options[k].DefaultStatus.ToString();
                                        la_entityattributes2.l_picklist.Add(item);
                                    }
                                }
                                //Statuslist
                                if (attribute2.GetType() == typeof(CrmDataProvider.CRMMetaData.StatusAttributeMetadata))
                                {
                                    CrmDataProvider.CRMMetaData.StatusAttributeMetadata current = (CrmDataProvider.CRMMetaData.StatusAttributeMetadata)attribute2;
                                    for (int k = 0; k < current.Options.Length; k++)
                                    {
                                        picklist item = new picklist();
                                        item.Description = current.Options[k].Description.ToString();
                                        item.OptionValue = current.Options[k].OptionValue.ToString();
                                        item.State = current.Options[k].State.ToString();
                                        la_entityattributes2.l_picklist.Add(item);
                                    }
                                }

                                //Attribute in Entity speichern
                                la_entity.l_entityattributes.Add(la_entityattributes2);
                            }


                            //Entity in la_entityattributes eintragen.
                            la_entityattributes.l_entity.Add(la_entity);

                        }
                    }
                    else
                    {
                        // The message box blocks until it is dismissed, and continue skips the Add
                        // below, so this attribute is missing from the result.
                        MessageBox.Show("ls_rel_entity ist leer - " + attribute.Name.ToString() + " - " + attribute.Type.ToString());
                        continue;
                    }


                }
                lar.Add(la_entityattributes);
                }

            // A failed RetrieveEntityMetadata call is not caught here and reaches the caller.
            return lar;
            }
        }
    }

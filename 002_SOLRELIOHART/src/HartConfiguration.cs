/*
 * Loads the HART configuration file and turns its command definitions into tag collections and
 * lookup tables. Initialize must run first: it loads the file, passes each commandSection child
 * through AddCommandTag, and then sorts the per-parameter command lists by priority. AddCommandTag
 * parses a command's Request and ExtensionRequest into write parameter tags and its Reply and
 * ExtensionReply into read parameter tags, recording for each parameter name which commands carry
 * it. Callers can then ask for the preferred read or write command for a parameter.
 * GetCommandByName builds a command object for a definition and needs DataSource set to a
 * HartDataSource beforehand.
 */
using System;
using System.Collections.Generic;
using SOLRELIO.Configuration;
using SOLRELIO.Common;
using SOLRELIO.Util;
using SOLRELIO.Network;
using InversionOfControl;
using SOLRELIO.Typing;


namespace SOLRELIO.HART
{
    public class HartConfiguration : Configuration.Configuration
    {
        /// <summary>
        /// Path that Initialize hands to Load.
        /// </summary>
        private string _ConfigPath;
        private IDataSource _DataSource;
        /// <summary>
        /// Maps a parameter name to the commands whose reply carries it. It is filled only for
        /// commands whose Access is not ReadWrite, and each list is sorted by ascending Priority in
        /// SortCommandByPriority.
        /// </summary>
        private HartCommandDictionary _ReadCommandDictionary = new HartCommandDictionary();
        /// <summary>
        /// Maps a parameter name to every command whose Request or ExtensionRequest contains it,
        /// sorted the same way.
        /// </summary>
        private HartCommandDictionary _WriteCommandDictionary = new HartCommandDictionary();
        private HartCommandTagCollection _CommandTagCollection = new HartCommandTagCollection();
        private HartDataItemTagCollection _DataItemTagCollection = new HartDataItemTagCollection();

        public HartConfiguration(string configPath)
        {
            _ConfigPath = configPath;
        }

        /// <summary>
        /// Creates the list for a parameter name on first use and then appends to it. The same
        /// command appears more than once if the name repeats across its request definitions.
        /// </summary>
        private void AddWriteParamCommandMap(string paramName, HartParamInfo paramInfo)
        {
            Guard.StringNotNullOrEmpty(paramName, "paramName");
            Guard.ArgumentNotNull(paramInfo, "paramInfo");

            if (!_WriteCommandDictionary.ContainsKey(paramName))
            {
                _WriteCommandDictionary[paramName] = new List<HartParamInfo>();
            }

            List<HartParamInfo> paramInfoList = _WriteCommandDictionary[paramName];
            paramInfoList.Add(paramInfo);

        }

        private void AddReadParamCommandMap(string paramName, HartParamInfo paramInfo)
        {
            Guard.StringNotNullOrEmpty(paramName, "paramName");
            Guard.ArgumentNotNull(paramInfo, "paramInfo");

            if (!_ReadCommandDictionary.ContainsKey(paramName))
            {
                _ReadCommandDictionary[paramName] = new List<HartParamInfo>();
            }

            List<HartParamInfo> paramInfoList = _ReadCommandDictionary[paramName];
            paramInfoList.Add(paramInfo);
        }

        /// <summary>
        /// Sorts each parameter's command list so that index 0 holds the lowest Priority value,
        /// which the lookup methods rely on, so it must run after all commands are added. Example:
        /// entries with priorities 3, 1, 2 end as 1, 2, 3. List.Sort is not stable, so entries with
        /// equal priorities may come out in any order.
        /// </summary>
        private void SortCommandByPriority()
        {
            foreach (string key in _ReadCommandDictionary.Keys)
            {
                _ReadCommandDictionary[key].Sort((paramInfo1, paramInfo2) => paramInfo1.Priority.CompareTo(paramInfo2.Priority));
            }

            foreach (string key in _WriteCommandDictionary.Keys)
            {
                _WriteCommandDictionary[key].Sort((paramInfo1, paramInfo2) => paramInfo1.Priority.CompareTo(paramInfo2.Priority));
            }
        }

        /// <summary>
        /// Parses one command element, which must be a HartCommandDefinition or the cast throws. It
        /// fills Request, ExtendedRequest, Reply, ExtendedReply and CommandStatus from whichever
        /// child elements exist, then stores the definition in the command collection.
        /// </summary>
        public void AddCommandTag(IConfigurationElement cmdItemTag)
        {
            Guard.ArgumentNotNull(cmdItemTag, "IConfigurationElement");

            HartCommandDefinition hartCommand = (HartCommandDefinition)cmdItemTag;


            // Request and ExtensionRequest parameters go to the write map. Their HartCommandInfo
            // keeps its default IsReadOnly, which the write path does not read.
            HartRequestDefinition rqtTag = cmdItemTag.GetElement("Request") as HartRequestDefinition;

            if (rqtTag != null)
            {

                HartCommandInfo commandInfo = new HartCommandInfo(hartCommand.Name);
                hartCommand.Request = AddWriteParameterTagCollection(rqtTag.Children, commandInfo);
            }

            HartExtensionRequestDefinition extRqtTag = cmdItemTag.GetElement("ExtensionRequest") as HartExtensionRequestDefinition;

            if (extRqtTag != null)
            {

                HartCommandInfo commandInfo = new HartCommandInfo(hartCommand.Name);
                hartCommand.ExtendedRequest = AddWriteParameterTagCollection(extRqtTag.Children, commandInfo);
            }

            HartReplyDefinition rplyTag = cmdItemTag.GetElement("Reply") as HartReplyDefinition;

            if (rplyTag != null)
            {

                HartCommandInfo commandInfo = new HartCommandInfo(hartCommand.Name);
                // Reply parameters reach the read map only when Access is something other than the
                // exact string ReadWrite.
                commandInfo.IsReadOnly = IsReadOnly(hartCommand.Access);
                hartCommand.Reply = AddReadParameterTagCollection(rplyTag.Children, commandInfo);
            }

            HartExtensionReplyDefinition extRplyTag = cmdItemTag.GetElement("ExtensionReply") as HartExtensionReplyDefinition;

            if (extRplyTag != null)
            {

                HartCommandInfo commandInfo = new HartCommandInfo(hartCommand.Name);
                commandInfo.IsReadOnly = IsReadOnly(hartCommand.Access);
                hartCommand.ExtendedReply = AddReadParameterTagCollection(extRplyTag.Children, commandInfo);
            }
            CommandStatusDefinition cmdsTag = cmdItemTag.GetElement("CommandStatus") as CommandStatusDefinition;
            if (cmdsTag != null)
            {
                ErrorDefinition errorTag;
                foreach (IConfigurationElement errorDict in cmdsTag.Children)
                {
                    errorTag = (ErrorDefinition)errorDict;
                    // An exception from Add is logged and only that status entry is dropped; the
                    // rest of the command is still stored.
                    try
                    {
                        hartCommand.CommandStatus.Add(errorTag.Code, errorTag);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Error while processing HartStatus in configuration.", ex);
                    }
                }
            }

            _CommandTagCollection.Add(hartCommand);
        }

        /// <summary>
        /// Any value other than the exact, case-sensitive ReadWrite, including null, counts as
        /// read-only.
        /// </summary>
        private bool IsReadOnly(string accessType)
        {
            bool readOnly = true;
            if (accessType == "ReadWrite")
                readOnly = false;

            return readOnly;
        }

        /// <summary>
        /// Flattens a reply definition into one tag list in two passes: the first recurses into
        /// every ParameterGroup and adds its tags, and the second adds the plain parameters. Group
        /// contents therefore come before direct parameters whatever the file order, so children A,
        /// Group{B, C}, D give B, C, A, D. Children that are neither groups nor HartParamDefinition
        /// are ignored.
        /// </summary>
        private HartParameterTagCollection AddReadParameterTagCollection(ReadOnlyObservableConfigurationElementCollection elementCollection, HartCommandInfo command)
        {
            Guard.ArgumentNotNull(command, "command");

            HartParameterTagCollection paramTags = new HartParameterTagCollection();

            ConfigurationElement childElement;
            ElementDefinition paramElement;
            HartParameterTagCollection paramGrp;

            foreach (IConfigurationElement config in elementCollection)
            {

                childElement = (ConfigurationElement)config;
                paramElement = childElement as ElementDefinition;


                if (paramElement != null)
                {
                    if (paramElement.TypeOf == "ParameterGroup")
                    {

                        paramGrp = AddReadParameterTagCollection(paramElement.Children, command);

                        foreach (HartParameterTag paramGrpTag in paramGrp)
                        {
                            paramTags.Add(paramGrpTag);
                        }
                    }
                }
            }
            foreach (IConfigurationElement config in elementCollection)
            {
                childElement = (ConfigurationElement)config;
                paramElement = childElement as ElementDefinition;


                if ((paramElement != null && paramElement.TypeOf == "ParameterGroup"))
                {
                    /* skip this node since already processed */
                }
                else
                {
                    HartParamDefinition paramDef = childElement as HartParamDefinition;
                    if (paramDef != null)
                    {
                        HartParamInfo paramInfo = new HartParamInfo();
                        paramInfo.CommandName = command.CommandName;

                        int priority = 0;
                        // Priority is passed through its string form. TryParse leaves 0 when it
                        // cannot parse, so an unparsable value sorts ahead of any positive
                        // priority.
                        int.TryParse(paramDef.Priority.ToString(), out priority);
                        paramInfo.Priority = priority;

                        // Parameters in nested groups are registered too, because the recursion
                        // passes the same command info down.
                        if (command.IsReadOnly)
                        {
                            AddReadParamCommandMap(paramDef.Name, paramInfo);
                        }

                        HartParameterTag paramTag = new HartParameterTag();
                        paramTag.Name = paramDef.Name;
                        // Length and Index keep their defaults when the definition does not give
                        // them.
                        if (paramDef.Length != null)
                        {
                            paramTag.Length = Convert.ToInt32(paramDef.Length);
                        }
                        paramTag.DataType = paramDef.DataType;
                        paramTag.Value = paramDef.Value;
                        paramTag.Group = paramDef.Group;
                        if (paramDef.Index != null)
                        {
                            paramTag.Index = Convert.ToInt32(paramDef.Index);
                        }
                        paramTags.Add(paramTag);
                    }
                }
            }
            return paramTags;
        }

        /// <summary>
        /// Builds the request tag list in file order, without expanding groups, and registers every
        /// parameter in the write map whatever the command's access. Unlike the read path, it also
        /// copies IsCacheable and UseModbusOverHart.
        /// </summary>
        private HartParameterTagCollection AddWriteParameterTagCollection(ReadOnlyObservableConfigurationElementCollection elementCollection, HartCommandInfo command)
        {
            Guard.ArgumentNotNull(command, "HartCommandInfo");

            HartParameterTagCollection paramTags = new HartParameterTagCollection();
            ConfigurationElement childelement;
            HartParamDefinition paramDef;
            HartParamInfo paramInfo;
            HartParameterTag paramTag;

            foreach (IConfigurationElement config in elementCollection)
            {
                childelement = (ConfigurationElement)config;
                paramDef = childelement as HartParamDefinition;

                if (paramDef != null)
                {
                    paramInfo = new HartParamInfo();
                    paramInfo.CommandName = command.CommandName;
                    // The info object goes into the map before its Priority is set.
                    // SortCommandByPriority still sees the priority assigned below, because the
                    // map holds that same object.
                    AddWriteParamCommandMap(paramDef.Name, paramInfo);

                    paramTag = new HartParameterTag();
                    paramTag.Name = paramDef.Name;
                    if (paramDef.Length != null)
                    {
                        paramTag.Length = Convert.ToInt32(paramDef.Length);
                    }

                    int priority = 0;
                    int.TryParse(paramDef.Priority.ToString(), out priority);
                    paramInfo.Priority = priority;
                    paramTag.DataType = paramDef.DataType;
                    paramTag.Value = paramDef.Value;
                    paramTag.Group = paramDef.Group;
                    paramTag.IsCacheable = paramDef.IsCacheable;
                    paramTag.UseModbusOverHart = paramDef.UseModbusOverHart;
                    if (paramDef.Index != null)
                    {
                        paramTag.Index = Convert.ToInt32(paramDef.Index);
                    }
                    paramTags.Add(paramTag);
                }
            }
            return paramTags;
        }


        /// <summary>
        /// Removes only the command definition; entries for that command stay in the read and write
        /// maps.
        /// </summary>
        public void RemoveCommandTag(string commandName)
        {
            Guard.StringNotNullOrEmpty(commandName, "commandName");
            _CommandTagCollection.Remove(commandName);
        }

        /// <summary>
        /// Resolves a type name through typeSection and returns null when the section or the entry
        /// is missing.
        /// </summary>
        public Type GetCommandType(string commandName)
        {
            Guard.StringNotNullOrEmpty(commandName, "commandName");
            Type commandType = null;
            Section section = (Section)base.GetSection("typeSection");
            if (section != null && section.ContainsElement(commandName))
            {
                TypeDefinition parameterType = section.GetElement(commandName) as TypeDefinition;
                commandType = parameterType.ObjectType;
            }

            return commandType;
        }

        /// <summary>
        /// Returns null for an unknown command name. Otherwise it builds a container holding the
        /// data source, the definition, this configuration and the data source's channel, under
        /// names that match the command constructor's parameters. It then registers the class named
        /// by the definition's Value in typeSection and resolves it. DataSource must already be a
        /// HartDataSource, since its Channel is read.
        /// </summary>
        public HartCommand GetCommandByName(string commandName)
        {
            Guard.StringNotNullOrEmpty(commandName, "commandName");
            HartCommand command = null ;

            if (_CommandTagCollection.Contains(commandName))
            {
                HartCommandDefinition tag = _CommandTagCollection[commandName];
                CompactContainer commandContainer = new CompactContainer();
                commandContainer.AddComponentInstance("dataSource", typeof(IDataSource), _DataSource);
                commandContainer.AddComponentInstance("tag", typeof(HartCommandDefinition), tag);
                commandContainer.AddComponentInstance("config", typeof(HartConfiguration), this);
                HartDataSource ds = _DataSource as HartDataSource;
                commandContainer.AddComponentInstance("channel", typeof(IChannel), ds.Channel);

                Type commandType = GetCommandType(tag.Value);

                commandContainer.AddComponent("command", typeof(HartCommand), commandType);
                command = commandContainer.Resolve<HartCommand>();
            }

            return command;
        }

        /// <summary>
        /// Looks a command up directly in commandSection rather than in the parsed collection; a
        /// failed lookup is logged and gives null.
        /// </summary>
        private HartCommandDefinition GetHartCommandTag(string name)
        {
            Guard.StringNotNullOrEmpty(name, "name");

            Section section = (Section)base.GetSection("commandSection");
            HartCommandDefinition tag = null;

            try
            {
                if (section != null)
                {
                    tag = section.GetElement(name) as HartCommandDefinition;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error Reading the HART Command Tag :", ex);
            }

            return tag;
        }

        // Method to lookup command name for a given tag.
        public HartParamInfo GetReadCommandNameForItem(string itemName)
        {

            Guard.StringNotNullOrEmpty(itemName, "itemName");
            // Returns the preferred entry, the one with the lowest Priority value once sorted, or
            // null when no read command carries the parameter.
            if (_ReadCommandDictionary.ContainsKey(itemName))
            {
                if (_ReadCommandDictionary[itemName].Count > 0)
                {
                    return _ReadCommandDictionary[itemName][0];
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup against the write map, where entry 0 is the preferred command after sorting.
        /// </summary>
        public HartParamInfo GetWriteCommandNameForItem(string itemName)
        {
            Guard.StringNotNullOrEmpty(itemName, "itemName");
            if (_WriteCommandDictionary.ContainsKey(itemName))
            {
                if (_WriteCommandDictionary[itemName].Count > 0)
                {
                    return _WriteCommandDictionary[itemName][0];
                }
            }
            return null;
        }

        /// <summary>
        /// Only the exact string Long selects long frames; every other non-empty value falls back
        /// to Short.
        /// </summary>
        public HartFrameType GetFrameType(string frame)
        {
            Guard.StringNotNullOrEmpty(frame, "frame");
            HartFrameType hartFrameType = HartFrameType.Short;
            if (frame == "Long")
            {
                hartFrameType = HartFrameType.Long;
            }

            return hartFrameType;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, and any other string throws ArgumentException.
        /// </summary>
        public AccessType GetAccessType(string accessType)
        {
            Guard.StringNotNullOrEmpty(accessType, "accessType");
            switch (accessType)
            {
                case "Read":
                    return AccessType.Read;
                case "Write":
                    return AccessType.Write;
                case "ReadWrite":
                    return AccessType.ReadWrite;
                default:
                    throw new ArgumentException("accessType must be either of Read Write or ReadWrite", "accessType");
            }
        }

        /// <summary>
        /// Must run before any lookup, since the maps and the command collection are filled here.
        /// </summary>
        public void Initialize()
        {
            Load(_ConfigPath);
            InitializeHartCommand();
        }

        private void InitializeHartCommand()
        {
            // Without a commandSection the maps stay empty, so both lookups return null and
            // GetCommandByName finds nothing.
            if (ContainsElement("commandSection"))
            {
                IConfigurationElement commandStore = GetElement("commandSection");

                foreach (IConfigurationElement cmdItemTag in commandStore.Children)
                {
                    AddCommandTag(cmdItemTag);

                }
                // Sorting waits until all commands are added, since one parameter's list can
                // gather entries from several commands.
                SortCommandByPriority();
            }
        }

        /// <summary>
        /// Reads a variable definition straight from variableSection; errors are logged and give
        /// null.
        /// </summary>
        public VariableDefinition GetDataItemDefinition(string name)
        {
            Guard.StringNotNullOrEmpty(name, "name");

            Section section = (Section)base.GetSection("variableSection");
            VariableDefinition tag = null;

            try
            {
                if (section != null)
                {
                    tag = section.GetElement(name) as VariableDefinition;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error getting ItemDefinition for this item :", ex);
            }
            return tag;
        }

        #region "Properties"
        public HartCommandTagCollection CommandTagCollection
        {
            get { return _CommandTagCollection; }
            set { _CommandTagCollection = value; }
        }

        public HartDataItemTagCollection DataItemTagCollection
        {
            get { return _DataItemTagCollection; }
            set { _DataItemTagCollection = value; }
        }
        #endregion
        public IDataSource DataSource
        {
            get
            {
                return _DataSource;
            }
            set
            {
                _DataSource = value;
            }
        }




        /// <summary>
        /// The data source reference is dropped without being disposed. The tag collections and
        /// both maps are disposed and set to null before the base class releases its own state.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_DataSource != null)
                {
                    _DataSource = null;
                }
                if (_DataItemTagCollection != null)
                {
                    _DataItemTagCollection.Dispose();
                    _DataItemTagCollection = null;
                }
                if (_CommandTagCollection != null)
                {
                    _CommandTagCollection.Dispose();
                    _CommandTagCollection = null;
                }
                if (_ReadCommandDictionary != null)
                {
                    _ReadCommandDictionary.Dispose();
                    _ReadCommandDictionary = null;
                }
                if (_WriteCommandDictionary != null)
                {
                    _WriteCommandDictionary.Dispose();
                    _WriteCommandDictionary = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}

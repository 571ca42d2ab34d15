using IxreRia.Actions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;
using ISSPlugin;
using Utilities;

namespace IxreRia.MivoVex
{
    public class ActionListParser
    {
        #region Fromtype
        public ScriptEnginePlaceholder.UserStringStruct UserStringFromXML(XmlDocument xmlDoc)
        {
            ActionList temp;
            temp = DataFromXML(xmlDoc);
            return UserStringFromData(temp);
        }
        #endregion

        #region Totype
        /// <summary>
        /// Builds one display line: standalone actions as separate words, keyboard chords joined by
        /// "+" once presses and releases balance. ColorIndex holds word boundaries, starting with
        /// 0.
        /// </summary>
        public ScriptEnginePlaceholder.UserStringStruct UserStringFromData(ActionList actionList)
        {
            ScriptEnginePlaceholder.UserStringStruct userStr;
            userStr = new ScriptEnginePlaceholder.UserStringStruct();
            String actionListString = "";
            List<ActionAbstract> pressedKeys = new List<ActionAbstract>();
            List<Int32> indexes = new List<int>();
            indexes.Add(0);
            Int32 numPressedKeys = 0;
            Int32 numReleasedKeys = 0;

            // Parsing works on a clone so the caller's list is never altered.
            List<ActionAbstract> actionsForParsing = actionList.Clone();

            foreach(ActionAbstract actionToParse in actionsForParsing)
            {
                // Delays never appear in the readable text.
                if (actionToParse.MyType == ActionType.ActionDelay)
                {
                    continue;
                }

                // Non-keyboard actions outside any chord become their own word. The boundary
                // stored here is the trailing space, while chord boundaries store the length after
                // it.
                if (numPressedKeys == numReleasedKeys && numPressedKeys == 0 && actionToParse.MyType != ActionType.ActionKeyboard)
                {
                    actionListString += actionToParse.ToReadableString() + " ";
                    indexes.Add(actionListString.Length - 1);
                    continue;
                }

                if (actionToParse.MyType == ActionType.ActionKeyboard)
                {
                    KeyboardAction keyToParse = actionToParse as KeyboardAction;

                    if (keyToParse.PressKey)
                    {
                        pressedKeys.Add(actionToParse);
                        ++numPressedKeys;
                    }
                    else
                    {
                        // Releases are kept too so the counts can balance, but only presses are
                        // printed when the chord is flushed.
                        pressedKeys.Add(actionToParse);
                        ++numReleasedKeys;
                    }

                    // Counts, not key identity, close a chord: press A, release B is treated as
                    // complete.
                    if (numPressedKeys == numReleasedKeys && numPressedKeys > 0)
                    {
                        foreach (ActionAbstract parsedKey in pressedKeys)
                        {
                            if (parsedKey.MyType == ActionType.ActionKeyboard)
                            {
                                KeyboardAction key = parsedKey as KeyboardAction;

                                if (key.PressKey)
                                {
                                    actionListString += key.ToReadableString(true) + "+";
                                }
                            }
                            else
                            {
                                actionListString += parsedKey.ToReadableString() + "+";
                            }
                        }
                        try
                        {
                            // Drops the trailing "+". If the chord printed nothing, this removes
                            // the previous space instead, or throws on an empty string, which is
                            // logged.
                            actionListString = actionListString.Remove(actionListString.Length - 1);
                        }
                        catch (Exception exc)
                        {
                            LogWriter.LogSystem(exc.ToString());
                        }
                        actionListString += " ";
                        indexes.Add(actionListString.Length);
                        pressedKeys = new List<ActionAbstract>(); ;
                        numPressedKeys = 0;
                        numReleasedKeys = 0;
                        continue;
                    }
                }
                else
                {
                    // Non-keyboard actions inside an open chord are printed as part of it, e.g.
                    // "Ctrl+Click+A".
                    pressedKeys.Add(actionToParse);
                    continue;
                }
            }

            // Flushes a chord left open at the end, e.g. a press with no release; unlike chords
            // above, no trailing space is added.
            if(pressedKeys.Count > 0)
            {
                foreach (ActionAbstract actionLeft in pressedKeys)
                {
                    if (actionLeft.MyType == ActionType.ActionKeyboard)
                    {
                        KeyboardAction keyToParse = actionLeft as KeyboardAction;

                        if (keyToParse.PressKey)
                        {
                            actionListString += keyToParse.ToReadableString(true) + "+";
                        }
                    }
                    else
                    {
                        actionListString += actionLeft.ToReadableString() + "+";
                    }
                }
                try
                {
                    if(actionListString.Length > 0)
                    {
                        actionListString = actionListString.Remove(actionListString.Length - 1);
                    }
                }
                catch (Exception exc)
                {
                    LogWriter.LogSystem(exc.ToString());
                }
                indexes.Add(actionListString.Length);
                pressedKeys = new List<ActionAbstract>(); ;
                numPressedKeys = 0;
                numReleasedKeys = 0;
            }

            userStr.ColorIndex = indexes;
            userStr.UserString = actionListString;
            
            return userStr;
        }

        /// <summary>
        /// Every concrete action type must be a known type or the serializer cannot write the
        /// polymorphic list.
        /// </summary>
        public static string JSONFromData(ActionList actionsToParse)
        {
            List<Type> ll_KnownType = new List<Type>();
            ll_KnownType.Add(typeof(SpecialAction));
            ll_KnownType.Add(typeof(DelayAction));
            ll_KnownType.Add(typeof(ExternalAction));
            ll_KnownType.Add(typeof(KeyboardAction));
            ll_KnownType.Add(typeof(RepeatAction));
            ll_KnownType.Add(typeof(MouseMoveAction));
            ll_KnownType.Add(typeof(SetLedAction));
            ll_KnownType.Add(typeof(ActionChangeLayer));
            ll_KnownType.Add(typeof(ClipboardAction));
            ll_KnownType.Add(typeof(ActionAbstract));
            DataContractJsonSerializer ser =
                        new DataContractJsonSerializer(typeof(ActionList),
                         ll_KnownType);

            MemoryStream m_stream = new MemoryStream();
            ser.WriteObject(m_stream, actionsToParse);
            return Encoding.UTF8.GetString(m_stream.ToArray());
        }

        /// <summary>
        /// The type list must cover every type JSONFromData may write, or reading that JSON fails.
        /// </summary>
        public static ActionList DataFromJSON(String json)
        {
            List<Type> ll_KnownType = new List<Type>();
            ll_KnownType.Add(typeof(SpecialAction));
            ll_KnownType.Add(typeof(DelayAction));
            ll_KnownType.Add(typeof(ExternalAction));
            ll_KnownType.Add(typeof(KeyboardAction));
            ll_KnownType.Add(typeof(RepeatAction));
            ll_KnownType.Add(typeof(MouseMoveAction));
            ll_KnownType.Add(typeof(SetLedAction));
            ll_KnownType.Add(typeof(ActionChangeLayer));
            ll_KnownType.Add(typeof(ClipboardAction));
            DataContractJsonSerializer ser =
                        new DataContractJsonSerializer(typeof(ActionList),
                         ll_KnownType);

            MemoryStream m_stream = new MemoryStream(Encoding.UTF8.GetBytes(json));
            return (ActionList)ser.ReadObject(m_stream);
        }

        /// <summary>
        /// On failure the error is logged and an empty XmlDocument is returned, not null.
        /// </summary>
        public XmlDocument XMLFromData(ActionList actionsToParse)
        {
            XmlDocument xmlDoc = new XmlDocument();

            try
            {
                XmlSerializer xmlSer = new XmlSerializer(typeof(ActionList));
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                // The empty prefix mapping is built but never passed to Serialize, so the default
                // xsi/xsd declarations still appear.
                ns.Add("", "");
                StringBuilder modifierList = new StringBuilder();

                // The writer reports UTF-8 so the XML declaration says utf-8 instead of
                // StringWriter's utf-16.
                using (var writer = new StringWriterWithEncoding(modifierList, Encoding.UTF8))
                {
                    xmlSer.Serialize(writer, actionsToParse);
                    xmlDoc.LoadXml(modifierList.ToString());
                }

            }
            catch (Exception exc)
            {
                LogWriter.LogSystem(exc.ToString());
            }

            return xmlDoc;
        }

        /// <summary>
        /// Returns an empty ActionList when deserialization throws; the "as" cast can still give
        /// null for a null result.
        /// </summary>
        public ActionList DataFromXML(XmlDocument dokas)
        {
            ActionList result = new ActionList();
            try
            {
                XmlSerializer xmlser = new XmlSerializer(typeof(ActionList));
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add("", "");

                StringReader reader = new StringReader(dokas.OuterXml);
                result = xmlser.Deserialize(reader) as ActionList;
                
            }
            catch (Exception exc)
            {
                LogWriter.LogSystem(exc.ToString());
            }
            return result;
        }
        #endregion
    }

    /// <summary>
    /// StringWriter whose Encoding property reports the given encoding; the text itself stays a
    /// .NET string.
    /// </summary>
    public class StringWriterWithEncoding : StringWriter
    {
        private readonly Encoding _encoding;

        public StringWriterWithEncoding(StringBuilder builder, Encoding encoding) : base(builder)
        {
            _encoding = encoding;
        }

        public override Encoding Encoding
        {
            get { return _encoding; }
        }
    }
}

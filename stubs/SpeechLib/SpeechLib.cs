// Stand-in for SAPI 5's SpeechLib: lines typed on standard input stand for speech, spoken text goes to standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;

namespace SpeechLib {
    public enum SpeechVoiceSpeakFlags { SVSFDefault = 0 }
    public enum SpeechRecognitionType { SRTStandard = 0 }
    public enum SpeechLoadOption { SLODynamic = 1 }
    public enum SpeechRuleState { SGDSActive = 1 }

    public delegate void _ISpeechRecoContextEvents_RecognitionEventHandler(int StreamNumber, object StreamPosition, SpeechRecognitionType RecognitionType, ISpeechRecoResult Result);

    public interface ISpeechGrammarRule { }

    public class SpVoice {
        /// <summary>
        /// Returns a fixed 0, whereas SAPI's Speak returns the stream number of the queued speech.
        /// </summary>
        public int Speak(String Text, SpeechVoiceSpeakFlags Flags) {
            Console.Out.WriteLine(Text);
            return 0;
        }
    }

    public class ISpeechPhraseRule {
        public int Id;
    }

    public class ISpeechPhraseProperty {
        public object Value;
    }

    public class ISpeechPhraseProperties {
        public List<ISpeechPhraseProperty> items = new List<ISpeechPhraseProperty>();
        public int Count { get { return items.Count; } }
        public ISpeechPhraseProperty Item(int Index) { return items[Index]; }
    }

    public class ISpeechPhraseInfo {
        public ISpeechPhraseRule Rule = new ISpeechPhraseRule();
        public ISpeechPhraseProperties Properties;
        public String text;
        /// <summary>
        /// Ignores all three arguments and returns the whole phrase, whereas SAPI uses them to pick
        /// a span of elements and whether to apply replacements.
        /// </summary>
        public String GetText(int StartElement, int Elements, bool UseReplacements) { return text; }
    }

    public class ISpeechRecoResult {
        public ISpeechPhraseInfo PhraseInfo = new ISpeechPhraseInfo();
    }

    public class ISpeechRecoGrammar {
        public XmlDocument rules;
        public bool active;
        static char[] blanks = { ' ', '\t', '\r', '\n' };

        /// <summary>
        /// Ignores LoadOption, whereas SAPI uses it to decide whether the loaded rules may be
        /// changed later.
        /// </summary>
        public void CmdLoadFromFile(String FileName, SpeechLoadOption LoadOption) {
            XmlDocument doc = new XmlDocument();
            doc.Load(FileName);
            rules = doc;
        }

        /// <summary>
        /// Ignores RuleId and switches the whole grammar on or off, whereas SAPI sets the state of
        /// the rule with that id.
        /// </summary>
        public void CmdSetRuleIdState(int RuleId, SpeechRuleState State) {
            active = State == SpeechRuleState.SGDSActive;
        }

        /// <summary>
        /// SAPI has no such member; here only rules marked TOPLEVEL='ACTIVE' are tried, and the
        /// first full match is returned.
        /// </summary>
        public ISpeechRecoResult Recognize(String phrase) {
            String[] words = phrase.ToLower().Split(blanks, StringSplitOptions.RemoveEmptyEntries);
            if (!active || rules == null || words.Length == 0) {
                return null;
            }
            foreach (XmlElement rule in rules.SelectNodes("/GRAMMAR/RULE[@TOPLEVEL='ACTIVE']")) {
                List<String> found = null;
                if (Sequence(rule.ChildNodes, 0, words, 0, new List<String>(), (end, vals) => {
                    found = vals;
                    return end == words.Length;
                })) {
                    ISpeechRecoResult result = new ISpeechRecoResult();
                    result.PhraseInfo.Rule.Id = int.Parse(rule.GetAttribute("ID"));
                    result.PhraseInfo.text = String.Join(" ", words);
                    if (found.Count > 0) {
                        result.PhraseInfo.Properties = new ISpeechPhraseProperties();
                        foreach (String val in found) {
                            ISpeechPhraseProperty property = new ISpeechPhraseProperty();
                            property.Value = val;
                            result.PhraseInfo.Properties.items.Add(property);
                        }
                    }
                    return result;
                }
            }
            return null;
        }

        bool Sequence(XmlNodeList nodes, int n, String[] words, int i, List<String> vals, Func<int, List<String>, bool> next) {
            if (n == nodes.Count) {
                return next(i, vals);
            }
            return Match(nodes[n], words, i, vals, (j, v) => Sequence(nodes, n + 1, words, j, v, next));
        }

        bool Match(XmlNode node, String[] words, int i, List<String> vals, Func<int, List<String>, bool> next) {
            if (node.NodeType == XmlNodeType.Text) {
                foreach (String word in node.Value.ToLower().Split(blanks, StringSplitOptions.RemoveEmptyEntries)) {
                    if (i == words.Length || words[i] != word) {
                        return false;
                    }
                    i++;
                }
                return next(i, vals);
            }
            if (node.NodeType != XmlNodeType.Element) {
                return next(i, vals);
            }
            XmlElement element = (XmlElement)node;
            if (element.Name == "L") {
                foreach (XmlNode choice in element.ChildNodes) {
                    if (choice.NodeType == XmlNodeType.Element && Match(choice, words, i, vals, next)) {
                        return true;
                    }
                }
                return false;
            }
            if (element.Name == "O" && next(i, vals)) {
                return true;
            }
            if (element.Name == "DICTATION") {
                for (int j = i + 1; j <= words.Length; j++) {
                    if (next(j, vals)) {
                        return true;
                    }
                }
                return false;
            }
            List<String> more = new List<String>(vals);
            if (element.HasAttribute("VAL")) {
                more.Add(element.GetAttribute("VAL"));
            }
            return Sequence(element.ChildNodes, 0, words, i, more, next);
        }
    }

    public class SpSharedRecoContext {
        public event _ISpeechRecoContextEvents_RecognitionEventHandler Recognition;
        public List<ISpeechRecoGrammar> grammars = new List<ISpeechRecoGrammar>();
        public SynchronizationContext context = SynchronizationContext.Current ?? new SynchronizationContext();
        public TextReader input = Console.In;

        public SpSharedRecoContext() {
            Thread listener = new Thread(Listen);
            listener.IsBackground = true;
            listener.Start();
        }

        public ISpeechRecoGrammar CreateGrammar(object GrammarId) {
            ISpeechRecoGrammar grammar = new ISpeechRecoGrammar();
            grammars.Add(grammar);
            return grammar;
        }

        void Listen() {
            String line;
            while ((line = input.ReadLine()) != null) {
                foreach (ISpeechRecoGrammar grammar in grammars.ToArray()) {
                    ISpeechRecoResult result = grammar.Recognize(line);
                    if (result != null) {
                        context.Post(state => Recognition(0, 0, SpeechRecognitionType.SRTStandard, result), null);
                        break;
                    }
                }
            }
        }
    }
}

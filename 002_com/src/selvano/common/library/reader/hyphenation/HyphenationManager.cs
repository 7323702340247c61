using com.amazon.winphone.util;
using com.selvano.common.log;

namespace com.selvano.common.library.reader.hyphenation
{
    /// <summary>
    /// User engines are keyed by language ID; key 0 holds a user engine used as the fallback for
    /// any language.
    /// </summary>
    public class HyphenationManager {
        internal HyphenationEngine defaultEngine = new DefaultHyphenationEngine();
        internal Hashtable<int, HyphenationEngine> table = new Hashtable<int, HyphenationEngine>();

        public HyphenationManager() {
        }

        public HyphenationEngine getHyphenationEngine(int languageID) {
        
            Log.log(Log.DEBUG, "Looking for an hyphenationEngine for the following language ID :" + languageID);
            // The Hashtable indexer is expected to yield null for a missing key, which selects the
            // fallback path.
            HyphenationEngine returnValue = table[languageID];
            HyphenationEngine chosenDefaultEngine= null;
            if (returnValue != null) {
                Log.log(Log.DEBUG,"User Hyphenation engine found for language ID " + languageID);
                return returnValue;
            }

            // A user engine under key 0 takes precedence over the built-in engine, even for
            // languages the built-in engine supports.
            returnValue = table[0];
            
            if (returnValue == null) {
                Log.log(Log.DEBUG,"No User Hyphenation engine found for language ID :" + languageID);
                for (int i = 0; i < defaultEngine.getSupportedLanguageIds().Length; i++) {
                    if (defaultEngine.getSupportedLanguageIds()[i] == languageID) {
                        returnValue = defaultEngine;
                        Log.log(Log.DEBUG,"SDK core default hyphenation engine found for language ID :" + languageID);
                        break;
                    }

                    // The built-in engine is kept as a fallback only if it lists language 0 among
                    // its IDs; otherwise the result may be null.
                    if (defaultEngine.getSupportedLanguageIds()[i] == 0) {
                        chosenDefaultEngine = defaultEngine;
                    }
                }
            } else {
            
                Log.log(Log.DEBUG,"User Hyphenation engine found default languageID");
            }
            
            if (returnValue == null) {
                Log.log(Log.DEBUG,"SDK core default hyphenation engine found default language ID will be used");
                returnValue = chosenDefaultEngine;
            }
            
            return returnValue;
        }
        
        /** 
         * Remove all Hyphenation Engines set by the user to HyphenationManager
         * SDK core default Engine is not affected by this call.
         */
        public void removeAll() {
            Log.log(Log.DEBUG, "Clearing all user defined hyphenation engine");
            table.Clear();            
        }
        
        /**
         * Removes the user-defined Hyphenation Engine for the specified language ID
         *
         * @param languageID languageID for which the user-defined engine will be removed
         */
        public void removeHyphenationEngine(int languageID) {
            // Negative IDs are refused, so a user engine under key 0 can still be removed.
            if (languageID >= 0) {
                table.Remove(languageID);
            } else {
                Log.log(Log.ERROR, "the languageID to remove is negative. Can't do that");
            }            
        }
        
        /**
         * Replace a current HyphenationEngine by the preferred one by the user.
         * By default, a HyphenationEngine provided by the SDK core implements the Hyphenation algorithm for some languages
         * A user may need to replace the one provided in order to implement the hyphenation rules for a given language :
         * e.g.: if a user set the arabic engine by using the setHyphenationEngine(int languageID, HyphenationEngine engine)
         * method, the engine given as parameter will be return as the one to implement the Hyphenation algorithm for the arabic
         * when calling getHyphenationEngine(int languageID)
         *
         * @param supportedLanguageID identifier of the language the engine refer to
         * @param engine The hyphenation engine
         */
        public bool setHyphenationEngine(int supportedLanguageID, HyphenationEngine engine) {
            bool returnValue = false;
            if (engine != null) {
                int[] languagesID = engine.getSupportedLanguageIds();
                if (languagesID != null) {
                    for (int i = 0; i < languagesID.Length; i++) {
                        // The engine is stored only under supportedLanguageID, and only if the
                        // engine itself lists that ID; other IDs it supports are not registered.
                        if (supportedLanguageID == languagesID[i]) {
                        Log.log(Log.DEBUG,"Adding user defined engine for the following language " + languagesID[i]);
                            table[languagesID[i]] = engine;
                            returnValue= true;                                                                        
                        }
                    }

                } else  {
                    Log.log(Log.ERROR, "The hyphenation engine to add is wrong. It returns null for the languagesID");
                }
            } else  {
                Log.log(Log.ERROR, "Trying to add NULL hyphenation engine");
            }

            // One error is logged for every false result, so null inputs are logged twice.
            if (!returnValue) {
                Log.log(Log.ERROR, "The hyphenation engine to add is wrong. The LanguagesID returned isn't equalt to the given languageID");
            }
            return returnValue;
        }
    }
}

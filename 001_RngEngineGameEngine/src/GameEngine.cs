/*
 * Turns an RNG request into a spin result. It loads the request's pay table, either from a file
 * path or from XML text cached under a given name. It then asks the request's RNG modules in order
 * for one random number per column and hands those numbers to the pay table to build the response.
 * Modules are looked up by key in a table filled once in the constructor. A module that throws is
 * logged to a file, and the next key is tried.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using RngEngine.GameEngine.Interfaces;

namespace RngEngine.GameEngine
{
    public class GameEngine
    {
        private Hashtable _rngModules;
        private string _defaultModuleKey;

        public GameEngine(IRngModule[] rngModules, string defaultModuleKey)
        {
            // Hashtable.Add throws on a null or duplicate key, so every module key must be unique.
            _rngModules = new Hashtable();
            foreach (var module in rngModules)
            {
                _rngModules.Add(module.Key, module);
            }

            _defaultModuleKey = defaultModuleKey;
        }

        public RngResponse GenerateResult(RngRequest request, string name = "")
        {
            PayTable payTable;
            if (string.IsNullOrEmpty(name))
            {
                payTable = PayTable.GetFromPath(request.PayTable);
            }
            else
            {
                payTable = PayTable.GetFromString(name, request.PayTable);
            }

            int[] randomNumbers = null;
                
            var moduleKeys = request.RngModuleKeys;
            if (moduleKeys.Count == 0)
            {
                // When no module is forced, the default key is added to the request's own list, so
                // the request still holds it afterwards.
                moduleKeys.Add(_defaultModuleKey);
            }

            foreach (var moduleKey in moduleKeys)
            {
                try
                {
                    // The first module that returns without throwing ends the loop; a null return
                    // also ends it and then leads to the exception below.
                    randomNumbers = GetRng(moduleKey).GetRandomNumber(request, payTable);
                    break;
                }
                catch (Exception e)
                {
                    try
                    {
                        FileInfo file = new FileInfo(@"c:\rng-error.log");
                        using (FileStream stream = file.Open(FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
                        using (StreamWriter writer = new StreamWriter(stream))
                        {
                            writer.WriteLine(DateTime.Now + ": Module " + moduleKey + " failed with the following exception:\r\n" + e.ToString());
                        }
                    }
                    catch (IOException)
                    {
                        // Logging is best effort; the next module is still tried.
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // Logging is best effort; the next module is still tried.
                    }
                }
            }

            if (randomNumbers == null)
            {
                throw new Exception("None of the selected RNG modules are available.");
            }

            return payTable.Get(request, randomNumbers);
        }

        internal IRngModule GetRng(string moduleKey)
        {
            // An unknown key yields null here, so the call above throws and is handled like a
            // failing module.
            return _rngModules[moduleKey] as IRngModule;
        }

        public string GetHealthcheckMessage()
        {
            StringBuilder sb = new StringBuilder();
            foreach (IRngModule module in _rngModules.Values)
            {
                // Asks each module once for its health-check number, writing one line per module.
                sb.AppendLine(String.Format("\t RNG-module key: {0}, generated random number {1} (It's ID of next row in case of DB-module)", module.Key, module.GetHealthcheckRandomNumber()));
            }
            return sb.ToString();
        }
    }
}

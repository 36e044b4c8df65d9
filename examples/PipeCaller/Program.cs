/*
 * Turns the command line into one JSON command, with CommandName and CommandParams, for the
 * address in DRANOTIA_PIPE or a fixed net.tcp default. It sends it through
 * NamedPipeClient.ProcessCommand as a single string, prints the reply and returns 0. An unknown
 * verb or too few arguments prints usage and returns 2.
 */
using System;
using System.IO;
using BrineLia.WinClient.Infrastructure.NamedPipe;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PipeCaller
{
    /// <summary>
    /// Example caller that plays the local program: it sends one command over the client's pipe and
    /// prints the reply. The address comes from DRANOTIA_PIPE (default: the App.config one).
    ///   PipeCaller state [entityId]
    ///   PipeCaller sign document.pdf signing.pfx password encryption.cer signature-infos.json [entityId]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var address = Environment.GetEnvironmentVariable("DRANOTIA_PIPE") ?? "net.tcp://127.0.0.1:8765/DranoTiaPipe";
            // A fresh random id is used whenever no entityId argument is given.
            var entityId = Guid.NewGuid().ToString();
            JObject command;
            if (args.Length >= 1 && args[0] == "state")
            {
                // State query: the second argument, if present, names the entity.
                command = new JObject
                {
                    ["CommandName"] = "GetDeviceReadyState",
                    ["CommandParams"] = new JObject { ["EntityId"] = args.Length > 1 ? args[1] : entityId }
                };
            }
            else if (args.Length >= 6 && args[0] == "sign")
            {
                // Argument order maps as follows: args[1] is the document, args[2] the signing
                // .pfx (SignatureCertificate), args[3] its password, args[4] the encryption
                // certificate, and args[5] a JSON array of signature infos. Files are sent
                // Base64-encoded. With exactly six arguments the entity id is random; a seventh
                // argument supplies it.
                command = new JObject
                {
                    ["CommandName"] = "HandleEvent",
                    ["CommandParams"] = new JObject
                    {
                        ["EntityId"] = args.Length > 6 ? args[6] : entityId,
                        ["SignatureInfos"] = JArray.Parse(File.ReadAllText(args[5])),
                        ["PrivateKeyPassword"] = args[3],
                        ["EncryptionKey"] = "",
                        ["EncryptionCertificate"] = Convert.ToBase64String(File.ReadAllBytes(args[4])),
                        ["SignatureCertificate"] = Convert.ToBase64String(File.ReadAllBytes(args[2])),
                        ["DocumentBase"] = Convert.ToBase64String(File.ReadAllBytes(args[1]))
                    }
                };
            }
            else
            {
                // Exit code 2 tells a calling script the arguments were not understood.
                Console.Error.WriteLine("usage: PipeCaller state [entityId] | PipeCaller sign document.pdf signing.pfx password encryption.cer signature-infos.json [entityId]");
                return 2;
            }

            // Formatting.None serializes the command as one line of JSON.
            var reply = new NamedPipeClient(address).ProcessCommand(command.ToString(Formatting.None));
            Console.WriteLine(reply);
            return 0;
        }
    }
}

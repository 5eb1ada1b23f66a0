// Stand-in for the maker's module web service, the SOAP server that the generated client
// NorriZo.ZalsalorModuleWebApi.ZalsalorModuleService (002 ZalsalorModuleWebApi/Reference.cs) calls.
// It answers the client's two rpc/encoded operations, GetZalsalorModules and UpdateZalsalorModule,
// on http://127.0.0.1:PORT/ (any path), from a modules file that it reads at each request.
//
// Run: mono ModuleServer.exe PORT MODULESFILE
//
// MODULESFILE is XML, one <Modul> per module, its children named as the client's ZalsalorModul
// fields (a missing file is an empty list; UpdateZalsalorModule writes the file):
//   <Modules>
//     <Modul>
//       <Modulname>NorriZo</Modulname>
//       <CurrentVersion>1.10.0</CurrentVersion>
//       <UpdateUrl>http://127.0.0.1/NorriZo.msi</UpdateUrl>
//       <ChangeLog>what the version brings</ChangeLog>
//     </Modul>
//   </Modules>

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace ModuleServer
{
    public static class Program
    {
        private const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string EncNs = "http://schemas.xmlsoap.org/soap/encoding/";
        private const string XsiNs = "http://www.w3.org/2001/XMLSchema-instance";
        private const string XsdNs = "http://www.w3.org/2001/XMLSchema";
        private const string CallNs = "http://www.services.example/api/Services";
        private const string TypesNs = "http://modules.example/soap/ZalsalorModuleService";
        private static readonly string[] Fields = { "Modulname", "CurrentVersion", "UpdateUrl", "ChangeLog" };

        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: mono ModuleServer.exe PORT MODULESFILE");
                return 2;
            }
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
            listener.Start();
            Console.WriteLine("module stand-in on http://127.0.0.1:{0}/, modules file {1}", args[0], args[1]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context, args[1]);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        /// <summary>
        /// Reads the SOAP call, runs it on the modules file and writes the answer (a SOAP fault with
        /// status 500 for a call it can't read).
        /// </summary>
        private static void Handle(HttpListenerContext context, string modulesFile)
        {
            MemoryStream answer = new MemoryStream();
            XmlWriter w = XmlWriter.Create(answer, new XmlWriterSettings { Encoding = new UTF8Encoding(false) });
            w.WriteStartElement("soap", "Envelope", SoapNs);
            w.WriteAttributeString("xmlns", "soapenc", null, EncNs);
            w.WriteAttributeString("xmlns", "xsi", null, XsiNs);
            w.WriteAttributeString("xmlns", "xsd", null, XsdNs);
            w.WriteAttributeString("xmlns", "types", null, TypesNs);
            w.WriteStartElement("soap", "Body", SoapNs);
            int status = 200;
            try
            {
                XmlDocument request = new XmlDocument();
                request.Load(context.Request.InputStream);
                XmlElement body = Child(request.DocumentElement, "Body");
                XmlElement call = body == null ? null : First(body);
                XmlElement parameter = call == null ? null : Resolve(Child(call, "Request"));
                if (parameter == null)
                {
                    throw new InvalidDataException("no SOAP call with a Request parameter");
                }
                Console.WriteLine("{0} {1}", call.LocalName, context.Request.Url.AbsolutePath);
                if (call.LocalName == "GetZalsalorModules")
                {
                    GetModules(w, parameter, modulesFile);
                }
                else if (call.LocalName == "UpdateZalsalorModule")
                {
                    UpdateModule(w, parameter, modulesFile);
                }
                else
                {
                    throw new InvalidDataException("unknown operation " + call.LocalName);
                }
            }
            catch (Exception ex) when (ex is XmlException || ex is InvalidDataException)
            {
                status = 500;
                w.WriteStartElement("soap", "Fault", SoapNs);
                w.WriteElementString("faultcode", "soap:Client");
                w.WriteElementString("faultstring", ex.Message);
                w.WriteEndElement();
            }
            w.WriteEndElement();
            w.WriteEndElement();
            w.Flush();
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = answer.Length;
            answer.WriteTo(context.Response.OutputStream);
        }

        /// <summary>
        /// Answers a ModuleRequestResult with every module of the file.
        /// </summary>
        private static void GetModules(XmlWriter w, XmlElement parameter, string modulesFile)
        {
            string authError = CheckAuthentication(parameter);
            List<XmlElement> modules = new List<XmlElement>();
            if (authError == null)
            {
                foreach (XmlNode node in Load(modulesFile).DocumentElement.ChildNodes)
                {
                    if (node is XmlElement && node.LocalName == "Modul")
                    {
                        modules.Add((XmlElement)node);
                    }
                }
            }
            StartAnswer(w, "GetZalsalorModulesResponse", "ModuleRequestResult");
            w.WriteStartElement("ZalsalorModule");
            w.WriteAttributeString("type", XsiNs, "soapenc:Array");
            w.WriteAttributeString("arrayType", EncNs, "types:ZalsalorModul[" + modules.Count + "]");
            foreach (XmlElement module in modules)
            {
                WriteModule(w, "Item", module);
            }
            w.WriteEndElement();
            EndAnswer(w, authError ?? modules.Count + " modules", authError != null);
        }

        /// <summary>
        /// Sets the sent module's fields in the file (adds the module if the file lacks it) and
        /// answers an UpdateModuleRequestResult with the stored module and what was done.
        /// </summary>
        private static void UpdateModule(XmlWriter w, XmlElement parameter, string modulesFile)
        {
            string response = CheckAuthentication(parameter);
            XmlElement sent = Resolve(Child(parameter, "Modul"));
            string name = sent == null ? null : Value(sent, "Modulname");
            if (response == null && string.IsNullOrEmpty(name))
            {
                response = "no module name sent";
            }
            XmlElement stored = null;
            if (response == null)
            {
                XmlDocument doc = Load(modulesFile);
                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    if (node is XmlElement && node.LocalName == "Modul" && Value((XmlElement)node, "Modulname") == name)
                    {
                        stored = (XmlElement)node;
                    }
                }
                List<string> changes = new List<string>();
                if (stored == null)
                {
                    stored = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("Modul"));
                    stored.AppendChild(doc.CreateElement("Modulname")).InnerText = name;
                }
                for (int i = 1; i < Fields.Length; i++)
                {
                    string value = Value(sent, Fields[i]);
                    string old = Value(stored, Fields[i]);
                    if (value != null && value != old)
                    {
                        XmlElement field = Child(stored, Fields[i]) ?? (XmlElement)stored.AppendChild(doc.CreateElement(Fields[i]));
                        field.InnerText = value;
                        changes.Add(Fields[i] + " '" + old + "' -> '" + value + "'");
                    }
                }
                doc.Save(modulesFile);
                response = "module " + name + (changes.Count == 0 ? " unchanged" : ": " + string.Join(", ", changes));
            }
            StartAnswer(w, "UpdateZalsalorModuleResponse", "UpdateModuleRequestResult");
            if (stored != null)
            {
                WriteModule(w, "ZalsalorModul", stored);
            }
            EndAnswer(w, response, stored == null);
        }

        /// <summary>
        /// Null if the call sends a user name, else the error to answer.
        /// </summary>
        private static string CheckAuthentication(XmlElement parameter)
        {
            XmlElement auth = Resolve(Child(parameter, "Authentication"));
            return auth != null && !string.IsNullOrEmpty(Value(auth, "Username")) ? null : "no authentication sent";
        }

        private static XmlDocument Load(string modulesFile)
        {
            XmlDocument doc = new XmlDocument();
            if (File.Exists(modulesFile))
            {
                doc.Load(modulesFile);
            }
            else
            {
                doc.AppendChild(doc.CreateElement("Modules"));
            }
            return doc;
        }

        private static void StartAnswer(XmlWriter w, string element, string type)
        {
            w.WriteAttributeString("soap", "encodingStyle", SoapNs, EncNs);
            w.WriteStartElement("tns", element, CallNs);
            w.WriteStartElement("return");
            w.WriteAttributeString("type", XsiNs, "types:" + type);
        }

        private static void EndAnswer(XmlWriter w, string serverResponse, bool error)
        {
            WriteValue(w, "ServerResponse", "string", serverResponse);
            WriteValue(w, "ErrorOccured", "boolean", error ? "true" : "false");
            w.WriteEndElement();
            w.WriteEndElement();
        }

        private static void WriteModule(XmlWriter w, string element, XmlElement module)
        {
            w.WriteStartElement(element);
            w.WriteAttributeString("type", XsiNs, "types:ZalsalorModul");
            foreach (string field in Fields)
            {
                string value = Value(module, field);
                if (value != null)
                {
                    WriteValue(w, field, "string", value);
                }
            }
            w.WriteEndElement();
        }

        private static void WriteValue(XmlWriter w, string element, string type, string value)
        {
            w.WriteStartElement(element);
            w.WriteAttributeString("type", XsiNs, "xsd:" + type);
            w.WriteString(value);
            w.WriteEndElement();
        }

        /// <summary>
        /// The element that an encoded reference (href="#id") points to, else the element itself.
        /// </summary>
        private static XmlElement Resolve(XmlElement element)
        {
            string href = element == null ? null : element.GetAttribute("href");
            if (string.IsNullOrEmpty(href))
            {
                return element;
            }
            foreach (XmlElement candidate in element.OwnerDocument.GetElementsByTagName("*"))
            {
                if (candidate.GetAttribute("id") == href.TrimStart('#'))
                {
                    return candidate;
                }
            }
            return null;
        }

        private static XmlElement Child(XmlElement parent, string localName)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node is XmlElement && node.LocalName == localName)
                {
                    return (XmlElement)node;
                }
            }
            return null;
        }

        private static XmlElement First(XmlElement parent)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node is XmlElement)
                {
                    return (XmlElement)node;
                }
            }
            return null;
        }

        /// <summary>
        /// The text of a field, null where it is missing or nil.
        /// </summary>
        private static string Value(XmlElement parent, string field)
        {
            XmlElement element = Resolve(Child(parent, field));
            return element == null || element.GetAttribute("nil", XsiNs) == "true" ? null : element.InnerText;
        }
    }
}

using System.IO;
using System.Web.Services.Protocols;

namespace Siteminder_communicator
{
    /// <summary>
    /// What the debug modes ask of SoapPatchExtension: the file that stands in for the service's
    /// reply, and whether to use it.
    /// </summary>
    public class SoapPatchExtensionContext
    {
        public static SoapPatchExtensionContext Instance { get; } = new SoapPatchExtensionContext();

        public string fname;
        public bool needInjectFile;
    }

    /// <summary>
    /// Passes requests and replies through unchanged, except that while the context asks for it
    /// the reply read from the server is replaced by the content of the context's file before it is
    /// deserialized.
    /// </summary>
    public class SoapPatchExtension : SoapExtension
    {
        private Stream wireStream;
        private Stream workStream;

        public override Stream ChainStream(Stream stream)
        {
            wireStream = stream;
            workStream = new MemoryStream();
            return workStream;
        }

        public override object GetInitializer(LogicalMethodInfo methodInfo, SoapExtensionAttribute attribute)
        {
            return null;
        }

        public override object GetInitializer(System.Type serviceType)
        {
            return null;
        }

        public override void Initialize(object initializer)
        {
        }

        public override void ProcessMessage(SoapMessage message)
        {
            switch (message.Stage)
            {
                case SoapMessageStage.AfterSerialize:
                    workStream.Position = 0;
                    workStream.CopyTo(wireStream);
                    break;

                case SoapMessageStage.BeforeDeserialize:
                    if (SoapPatchExtensionContext.Instance.needInjectFile)
                    {
                        using (var injected = File.OpenRead(SoapPatchExtensionContext.Instance.fname))
                        {
                            injected.CopyTo(workStream);
                        }
                    }
                    else
                    {
                        wireStream.CopyTo(workStream);
                    }
                    workStream.Position = 0;
                    break;
            }
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DotLiquid;
using log4net;
using log4net.Config;

namespace SytaTro
{
    public static class TemplateHelper
    {
        private static readonly ILog log = LogManager.GetLogger(typeof (TemplateHelper));

        /// <summary>
        /// Every type in the model's namespace is registered so nested objects of those types can
        /// be read by templates.
        /// </summary>
        static void RegisterViewModel(Type rootType)
        {
            rootType.Assembly.GetTypes()
                .Where(t => t.Namespace == rootType.Namespace)
                .ToList()
                .ForEach(RegisterSafeTypeWithAllProperties);
        }

        static void RegisterSafeTypeWithAllProperties(Type type)
        {
            Template.RegisterSafeType(type,
                type.GetProperties()
                .Select(p => p.Name)
                .ToArray()
            );
        }

        /// <summary>
        /// Templates are embedded resources looked up by full name in this assembly; an unknown
        /// name yields a null stream and the read fails.
        /// </summary>
        public static string Render(object model, string templateName)
        {
            log.Debug("Lecture du template <" + templateName + ">");
            RegisterViewModel(model.GetType());
            // Registration is repeated on every render.
            var template = Template.Parse(new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(templateName)).ReadToEnd());
            return template.Render(Hash.FromAnonymousObject(model));
        }
    }
}

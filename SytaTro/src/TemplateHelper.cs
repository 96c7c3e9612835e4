/*
 * Renders a DotLiquid template, read from a resource embedded in this assembly, against a model
 * object. Before parsing, it registers the model's sibling types as safe with all their public
 * properties, so the template can read them. The model's own properties become the template's
 * top-level variables.
 */
using DotLiquid;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SytaTro
{
    public static class TemplateHelper
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(TemplateHelper));

        private static void RegisterViewModel(Type rootType)
        {
            // The namespace must match exactly, so types in sub-namespaces are not registered.
            // This scan runs again on every render.
            rootType.Assembly.GetTypes()
            .Where(t => t.Namespace == rootType.Namespace)
            .ToList()
            .ForEach(RegisterSafeTypeWithAllProperties);
        }

        private static void RegisterSafeTypeWithAllProperties(Type type)
        {
            Template.RegisterSafeType(type, type.GetProperties().Select(p => p.Name).ToArray());
        }

        public static string Render(object model, string templateName)
        {
            log.Debug("Lecture du template <" + templateName + ">");
            RegisterViewModel(model.GetType());
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(templateName))
            using (var reader = new StreamReader(stream))
            {
                var template = Template.Parse(reader.ReadToEnd());
                var result = template.Render(Hash.FromAnonymousObject(model));
                return result;
            }
        }
    }
}

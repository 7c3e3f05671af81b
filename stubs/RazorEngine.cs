// Stand-in for RazorEngine, which no registry here serves: the members the plug-in calls, doing the
// real work through System.Web.Razor (Microsoft.AspNet.Razor) and CSharpCodeProvider.
using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Razor;
using Microsoft.CSharp;
using RazorEngine.Configuration;
using RazorEngine.Templating;

namespace RazorEngine
{
    public static class Engine
    {
        /// <summary>
        /// Null until assigned here; RazorEngine gives a default service.
        /// </summary>
        public static IRazorEngineService Razor { get; set; }
    }
}

namespace RazorEngine.Configuration
{
    public class TemplateServiceConfiguration
    {
        public ISet<string> Namespaces { get; } = new HashSet<string> { "System", "System.Linq" };
    }
}

namespace RazorEngine.Templating
{
    public interface IRazorEngineService
    {
        bool IsTemplateCached(string key, Type modelType);
        void Compile(string template, string key, Type modelType);
        string Run(string key, Type modelType, object model);
    }

    public interface ITemplate
    {
        string Run(object model);
    }

    /// <summary>The base class of every compiled template; Razor's generated Execute writes through it.</summary>
    public abstract class TemplateBase<T> : ITemplate
    {
        private readonly StringBuilder output = new StringBuilder();
        public T Model { get; private set; }
        public abstract void Execute();
        /// <summary>
        /// Appends values as given; RazorEngine's default configuration HTML-encodes them.
        /// </summary>
        public void Write(object value) => output.Append(value);
        public void WriteLiteral(string literal) => output.Append(literal);

        public string Run(object model)
        {
            Model = (T)model;
            Execute();
            return output.ToString();
        }
    }

    public sealed class RazorEngineService : IRazorEngineService
    {
        private readonly TemplateServiceConfiguration config;
        private readonly ConcurrentDictionary<Tuple<string, Type>, Type> cache = new ConcurrentDictionary<Tuple<string, Type>, Type>();

        private RazorEngineService(TemplateServiceConfiguration config) { this.config = config; }

        public static IRazorEngineService Create(TemplateServiceConfiguration config) => new RazorEngineService(config);

        public bool IsTemplateCached(string key, Type modelType) => cache.ContainsKey(Tuple.Create(key, modelType));

        public void Compile(string template, string key, Type modelType)
        {
            var host = new RazorEngineHost(new CSharpRazorCodeLanguage())
            {
                DefaultNamespace = "RazorEngine.Compiled",
                DefaultClassName = "Template_" + key,
                DefaultBaseClass = $"{typeof(TemplateBase<>).Namespace}.TemplateBase<{modelType.FullName.Replace('+', '.')}>",
            };
            foreach (var ns in config.Namespaces) host.NamespaceImports.Add(ns);
            var code = new RazorTemplateEngine(host).GenerateCode(new StringReader(template));
            if (!code.Success)
                throw new InvalidOperationException("Template parse errors: " + string.Join("; ", code.ParserErrors));

            var references = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && !string.IsNullOrEmpty(a.Location))
                .Select(a => a.Location).Distinct().ToArray();
            var result = new CSharpCodeProvider().CompileAssemblyFromDom(new CompilerParameters(references) { GenerateInMemory = true }, code.GeneratedCode);
            if (result.Errors.HasErrors)
                throw new InvalidOperationException("Template compile errors: " + string.Join("; ", result.Errors.Cast<CompilerError>().Where(e => !e.IsWarning)));
            cache[Tuple.Create(key, modelType)] = result.CompiledAssembly.GetType(host.DefaultNamespace + "." + host.DefaultClassName);
        }

        public string Run(string key, Type modelType, object model)
        {
            if (!cache.TryGetValue(Tuple.Create(key, modelType), out var type))
                throw new InvalidOperationException($"No template is compiled under the key {key} for {modelType}.");
            return ((ITemplate)Activator.CreateInstance(type)).Run(model);
        }
    }
}

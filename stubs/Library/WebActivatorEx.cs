// Stand-in for the WebActivatorEx package (not served here): the two assembly attributes and what runs them.
// Pre-start methods run from System.Web's PreApplicationStartMethod; post-start methods run once, at the first
// request, where HttpContext.Current is set.
using System;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Compilation;

[assembly: PreApplicationStartMethod(typeof(WebActivatorEx.ActivationManager), "Run")]

namespace WebActivatorEx
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class PreApplicationStartMethodAttribute : Attribute
    {
        public PreApplicationStartMethodAttribute(Type type, string methodName)
        {
            Type = type;
            MethodName = methodName;
        }

        public Type Type { get; private set; }
        public string MethodName { get; private set; }

        public void InvokeMethod()
        {
            Type.GetMethod(MethodName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, null);
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class PostApplicationStartMethodAttribute : PreApplicationStartMethodAttribute
    {
        public PostApplicationStartMethodAttribute(Type type, string methodName) : base(type, methodName)
        {
        }
    }

    public static class ActivationManager
    {
        private static readonly object Lock = new object();
        private static bool postStarted;

        public static void Run()
        {
            RunMethods<PreApplicationStartMethodAttribute>();
            HttpApplication.RegisterModule(typeof(PostStartModule));
        }

        /// <summary>
        /// Methods run in the order reflection returns assemblies and attributes; this stub has no
        /// Order property, unlike WebActivatorEx, whose attributes take an Order that sets the
        /// running order.
        /// </summary>
        private static void RunMethods<TAttribute>() where TAttribute : PreApplicationStartMethodAttribute
        {
            foreach (Assembly assembly in BuildManager.GetReferencedAssemblies().Cast<Assembly>())
            {
                foreach (TAttribute attribute in assembly.GetCustomAttributes<TAttribute>().Where(a => a.GetType() == typeof(TAttribute)))
                {
                    attribute.InvokeMethod();
                }
            }
        }

        private class PostStartModule : IHttpModule
        {
            public void Init(HttpApplication context)
            {
                context.BeginRequest += (sender, e) =>
                {
                    lock (Lock)
                    {
                        if (!postStarted)
                        {
                            postStarted = true;
                            RunMethods<PostApplicationStartMethodAttribute>();
                        }
                    }
                };
            }

            public void Dispose()
            {
            }
        }
    }
}

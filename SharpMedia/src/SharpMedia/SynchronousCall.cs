/*
 * Bundles a delegate with its argument array so the call can be stored and run later. Invoke uses
 * DynamicInvoke, so arguments are matched to the delegate's parameters at run time rather than
 * compile time.
 */
using System;

namespace SharpMedia
{
    public class SynchronousCall
    {
        private Delegate method;
        public Delegate Method { get { return method; } set { method = value; } }

        private object[] parameters;
        public object[] Params { get { return parameters; } set { parameters = value; } }

        public SynchronousCall(Delegate method, params object[] parameters)
        {
            this.method = method;
            this.parameters = parameters;
        }

        public virtual void Invoke()
        {
            method.DynamicInvoke(parameters);
        }
    }
}

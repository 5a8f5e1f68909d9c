/*
 * Exception for a module type with no implementation; Message is built from a type name taken from
 * the sender's runtime type or passed in directly.
 */
using System;

namespace CalraTo.Exceptions
{
    public class ModuleNotImplementedException : Exception
    {
        private object m_Sender { get; set; }
        private string m_ModuleType { get; set; }

        public ModuleNotImplementedException(object sender)
            : base()
        {
            m_Sender = sender;
            // GetType is called on the sender, so a null sender throws a NullReferenceException
            // here.
            m_ModuleType = m_Sender.GetType().ToString();
        }

        public ModuleNotImplementedException(string moduleType)
            : base()
        {
            m_ModuleType = moduleType;
        }

        public override string Message
        {
            get
            {
                return $"Module {m_ModuleType} is not implemented.";
            }
        }
    }
}

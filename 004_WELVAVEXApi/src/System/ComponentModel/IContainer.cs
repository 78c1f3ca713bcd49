/*
 * Resolves objects by type after registration, either plainly or as a singleton, and Add takes a
 * ready object. The name matches the framework's System.ComponentModel.IContainer, but the members
 * differ.
 */
using System;

namespace System.ComponentModel
{
    public interface IContainer
    {
        object Resolve(Type typeToResolve);
        void Register(Type registerType, Type registerImplementation);
        void RegisterSingleton(Type RegisterType, Type RegisterImplementation);
        void Add(object s);
    }
}

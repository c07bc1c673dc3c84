/*
 * Small contracts used across the extension: a test accepting or rejecting an Edge, an added and
 * removed event pair for typed lists with its handler delegate, and saving and loading through
 * XmlWriter and XmlReader.
 */
using System.Xml;

namespace ZalroFen.MxExtension
{
    public interface EdgeFilter
    {
        bool Accept(Edge e);
    }

    public delegate void ListItemEventHandler<T>(object sender, ListItemEventArgs<T> e);

    public interface IListEvents<T>
    {
        event ListItemEventHandler<T> ItemAdded;
        event ListItemEventHandler<T> ItemRemoved;
    }

    public interface IPersistXml
    {
        void Save(XmlWriter writer);
        void Load(XmlReader reader);
    }
}

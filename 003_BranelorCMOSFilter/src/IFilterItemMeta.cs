/*
 * A read-only description of a filter item: identifier, name, group, icon, descriptions, author
 * and version.
 */
namespace Branelor.CMOS.Filter
{
  public interface IFilterItemMeta
  {
    string Guid { get;}

    string Name { get; }

    int GroupID { get;}

    int IconID { get;}

    string Description { get;}

    string ShortDescription { get;}

    string Author { get;}

    int Version { get; }
  }
}

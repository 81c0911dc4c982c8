// The models name sqlite-net by the namespace SQLite4Unity3d; the package sqlite-net-pcl serves it
// as SQLite, whose own attribute types it matches.
global using SQLite;

namespace SQLite4Unity3d
{
}

// The namespace of the library's persistent data types; 004 files name it in their usings without using
// a type of it here.
namespace GARTARO.DataCore.PersistentData
{
}

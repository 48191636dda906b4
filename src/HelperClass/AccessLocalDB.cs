/*
 * Declares a class whose only member is an empty constructor.
 */
namespace TelbeTia.HelperClass
{
    public class AccessLocalDB
    {
        public AccessLocalDB()
        {

        }
    }
}

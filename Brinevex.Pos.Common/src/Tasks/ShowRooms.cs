/*
 * Declares ShowRooms, a class with no members or behavior.
 */
namespace Brinevex.Pos.Common.Tasks
{
    public class ShowRooms
    {
    }
}

/*
 * Requires every data model to expose a settable integer Id.
 */
namespace LorsaLio.Data;

public interface IDataModel
{
    int Id { get; set; }
}

/*
 * Holds an act id and an org unit id as public fields.
 */
using System.Windows;
using System.Windows.Controls;
namespace ProductionControl.Local{
public class StructureActLink{
public string ActId;public string UnitId;}
}

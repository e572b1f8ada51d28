/*
 * Orders budget tree entries by their path string alone.
 */
using System;
using System.Collections.Generic;

namespace Allabex.MCUB.Models
{
    /// <summary>
    /// Сравнитель для сортировки позиций БК
    /// </summary>
    public class BudgetComparer : IComparer<BudgetTree.BudgetTreeDBStruct>
    {
        int IComparer<BudgetTree.BudgetTreeDBStruct>.Compare( BudgetTree.BudgetTreeDBStruct x, BudgetTree.BudgetTreeDBStruct y )
        {
            // String.Compare is culture-sensitive; a null path sorts before any other.
            return String.Compare( x.path, y.path );
        }
    }
}

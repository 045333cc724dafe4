/*
 * Holds one period constraint type, picked from three enum values and stored when constructed; it
 * implements IDisposable so it can sit in a using block.
 */
using System;
using SoldeVex.ERP.Data.Contract.Core.DataDictionary;
using SoldeVex.ERP.Data.Access;

namespace SoldeVex.ERP.Business.Core.DataDictionary
{
    public class PeriodConstraintOperation : IDisposable
    {
        public enum ConstraintType
        {
            N1,
            N2,
            N3
        }

        /// <summary>
        /// Public and writable, so callers can change the constraint after construction.
        /// </summary>
        public ConstraintType PeriodeConstraint;

        public PeriodConstraintOperation(ConstraintType constraintType)
        {
            PeriodeConstraint = constraintType;
        }

        public void Set()
        {
        }

        public void Dispose()
        {
           
        }
    }
}

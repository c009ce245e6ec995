/*
 * Checks whether an endpoint or a tag has policies and moves endpoint state between the
 * RecalculatePolicies and HasPolicies flags. Per-endpoint setters go through ChangeEndpointState
 * and tag-based setters through ChangeEndpointsState, and each pair of setters passes the same two
 * flags in opposite order. The three-argument SetPolicyRecalculationByTag combines the tag check
 * with the tag-based setter.
 */
using System;
using EvneNo.Console.Data;
using EvneNo.Console.Endpoints;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Policies
{
  public static class PolicyRecalculationHandler
  {
    public static bool HasEndpointPolicy(IDb db, int id)
    {
      if (db == null)
      {
        throw new ArgumentNullException("db");
      }

      // The scalar function's result is read directly as a bool for the given id.
      return db.ExecuteScalar<bool>(new SqlSelectFunc(new SqlFuncCall("dbo.func_Data_HasEndpointNewPolicies", id), false));
    }

    public static bool HasTagPolicy(IDb db, int id, SearchDirections direction)
    {
      if (db == null)
      {
        throw new ArgumentNullException("db");
      }

      // Only a result of exactly 1 counts as having a tag policy; 0 or any other value gives
      // false.
      return db.ExecuteStoredProcedureIntScalar("dbo.Data_HasTagPolicy", id, direction) == 1;
    }

    public static void SetPolicyRecalculation(IDb db, int id)
    {
      EndpointsDataHandler.ChangeEndpointState(db, id, EndpointStates.RecalculatePolicies, EndpointStates.HasPolicies, true);
    }

    public static void SetByPolicy(IDb db, Guid id, bool recalculate)
    {
      if (db == null)
      {
        throw new ArgumentNullException("db");
      }

      db.ExecuteStoredProcedure("dbo.Data_SetRecalculationByPolicy", id, recalculate);
    }

    public static void SetHasPolicy(IDb db, int id)
    {
      EndpointsDataHandler.ChangeEndpointState(db, id, EndpointStates.HasPolicies, EndpointStates.RecalculatePolicies, true);
    }

    public static void SetPolicyRecalculationByTag(IDb db, int id)
    {
      EndpointsDataHandler.ChangeEndpointsState(db, id, EndpointStates.RecalculatePolicies, EndpointStates.HasPolicies, true);
    }

    public static void SetHasPolicyByTag(IDb db, int id)
    {
      EndpointsDataHandler.ChangeEndpointsState(db, id, EndpointStates.HasPolicies, EndpointStates.RecalculatePolicies, true);
    }

    /// <summary>
    /// Endpoints under the tag are marked only when the tag has a policy in the given direction,
    /// and the return value tells the caller whether that marking happened.
    /// </summary>
    public static bool SetPolicyRecalculationByTag(IDb db, int id, SearchDirections direction)
    {
      if (HasTagPolicy(db, id, direction))
      {
        // This calls the two-argument overload, not this method again.
        SetPolicyRecalculationByTag(db, id);
        return true;
      }

      return false;
    }
  }
}

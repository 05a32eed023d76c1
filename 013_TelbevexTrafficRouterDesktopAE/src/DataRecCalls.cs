#if WINDOWS || net7
#nullable enable
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Ext.ADO.Extensions;
using Telbevex.Base.Objects;
using Telbevex.TrafficRouter.Base.A2B_Core;
using Telbevex.TrafficRouter.BaseCore;

namespace Telbevex.TrafficRouter.DesktopAE
{
  public static class DataRecCalls
  {
    #region A2B_Implementation
    public static async Task<List<Tuple4_DataAttIntIntInt>?> GetAttributes(PipelineDesktopAE pipeline)
    {
      if (pipeline == null) throw new ArgumentNullException();
      await pipeline.RefreshTokenIfNeeded();

      switch (pipeline.ConnMethod)
      {
        case Base.PipelineBase.ConnMethods.A2BAPI:
          try
          {
						var result = await Task.Run(() => pipeline.api.GetAttributes_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, "null"));

						List<Tuple4_DataAttIntIntInt> tuples = new List<Tuple4_DataAttIntIntInt>();
						foreach (var tuple in result)
						{
							DataAtt dab = A2B_Obj.GetDab(tuple.Item1)!;
							tuples.Add(new Tuple4_DataAttIntIntInt(dab, tuple.Item2.Value, tuple.Item3.Value, tuple.Item4.Value));
						}

						return tuples;
					}
          catch (Exception ex)
          {
            throw ex;
          }
        
        case Base.PipelineBase.ConnMethods.DirectDbConn:
          return await Task.Run(() => pipeline.db.GetAttributes("null"));

        default:
          break;
      }

      return null;
    }

    public static async Task<List<Tuple5_ObjObjIntIntInt>?> GetAttributes2(PipelineDesktopAE pipeline)
    {
      var tuples = await GetAttributes(pipeline);
      if (tuples == null) return null;
      List<Tuple5_ObjObjIntIntInt> retTuples = new List<Tuple5_ObjObjIntIntInt>();
      foreach (var tuple in tuples)
      {
        retTuples.Add(new Tuple5_ObjObjIntIntInt(tuple.Item1, null, tuple.Item2, tuple.Item3, tuple.Item4));
			}

      return retTuples;
		}

		public static async Task<List<string>?> GetDistinctAttributeCategoryValues(PipelineDesktopAE pipeline)
    {
			if (pipeline == null) throw new ArgumentNullException();
			await pipeline.RefreshTokenIfNeeded();

			switch (pipeline.ConnMethod)
			{
				case Base.PipelineBase.ConnMethods.A2BAPI:
				try
				{
					var result = await Task.Run(() => pipeline.api.GetDistinctCategoryValues_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id));
					return (List<string>?)result;
				}
				catch (Exception ex)
				{
					throw ex;
				}

				case Base.PipelineBase.ConnMethods.DirectDbConn:
				return await Task.Run(() => pipeline.db.GetDistinctCategoryValues());

				default:
				break;
			}

			return null;
		}

		public static async Task UpdateBool(PipelineDesktopAE pipeline, int rec_id, bool newValue)
    {
			if (pipeline == null) throw new ArgumentNullException();
			await pipeline.RefreshTokenIfNeeded();
			
      switch (pipeline.ConnMethod)
      {
        case Base.PipelineBase.ConnMethods.A2BAPI:
				try
				{
					await Task.Run(() => pipeline.api.UpdateBool_PUTAsync(
                                                             pipeline.currentUser.id, 
                                                             pipeline.proj_id, 
                                                             pipeline.teamTelbevex_id, 
                                                             rec_id, 
                                                             newValue));
				}
				catch (Exception ex)
				{
					throw ex;
				}
				break;

        case Base.PipelineBase.ConnMethods.DirectDbConn:
          await Task.Run(() => pipeline.db.UpdateBool(rec_id, newValue, pipeline.currentUser.id));
          break;

        default:
          break;
      }
		}

    public static async Task<long?> UpdateDateTicks(PipelineDesktopAE pipeline, int rec_id, long? ticks)
    {
			if (pipeline == null) throw new ArgumentNullException();
			await pipeline.RefreshTokenIfNeeded();

			switch (pipeline.ConnMethod)
			{
				case Base.PipelineBase.ConnMethods.A2BAPI:
				try
				{
					var result = await Task.Run(() => pipeline.api.UpdateDateTicks_PUTAsync(
											pipeline.currentUser.id,
											pipeline.proj_id,
											pipeline.teamTelbevex_id,
											rec_id,
											ticks ?? 0));

					return (long)result;
				}
				catch (Exception ex)
				{
					throw ex;
				}

				case Base.PipelineBase.ConnMethods.DirectDbConn:
				await Task.Run(() => pipeline.db.UpdateDateTicks(rec_id, ticks, pipeline.currentUser.id));
				break;

				default:
				break;
			}

			return null;
		}

    /// <summary>
    /// This is legacy, but for goal of no support of the DirectDbConn eventually, just worry about A2BAPI
    /// </summary>
    public static async Task UpdateString(PipelineDesktopAE pipeline, int rec_id, string? newValue)
    {
      if (pipeline == null) throw new ArgumentNullException();
      await pipeline.RefreshTokenIfNeeded();

      if(newValue == null) newValue = "";

      switch (pipeline.ConnMethod)
      {
        case Base.PipelineBase.ConnMethods.A2BAPI:
          var body = new Telbevex_Api_Base_Models_DataRecString()
          {
            Untrusted_user_id = pipeline.currentUser.id,
            Proj_id = pipeline.proj_id,
            TeamTelbevex_id = pipeline.teamTelbevex_id,
            Rec_id = rec_id,
            NewValue = newValue,
          };

				await Task.Run(() => pipeline.api.UpdateString_POSTAsync(body));
				break;

        case Base.PipelineBase.ConnMethods.DirectDbConn:
          await Task.Run(() => pipeline.db.UpdateString(rec_id, newValue, pipeline.currentUser.id));
					break;

				default:
				break;
			}
		}
  }
  #endregion
}
#endif

/*
 * Merges a configuration a user submitted (usersConfig) into the full system configuration and
 * returns a new result that starts as a deep copy of the full config. Merge copies revision
 * fields, server names and monitoring info, then runs three passes: channels (only if the user's
 * group may configure channels), maps with map switchers, and archive mark categories. Items the
 * user could see in the base but left out of the submission are dropped when channels and
 * switchers are rebuilt. Items outside the user's view are kept. The channel pass edits
 * fullConfig's channel tree in place, so the caller's fullConfig is changed by Merge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Config;

internal partial class ConfigMerger
{
   /// <summary>
   /// User whose group rights decide which channels, maps and switchers the submission is allowed
   /// to delete.
   /// </summary>
   private readonly User applyingConfigUser;
   /// <summary>
   /// Base config. Its deep copy becomes the result, and the channel pass removes channels from
   /// this object directly.
   /// </summary>
   private readonly CommonConfig fullConfig;
   private readonly CommonConfig usersConfig;

   public ConfigMerger(User applyingConfigUser, CommonConfig fullConfig, CommonConfig usersConfig)
   {
      if (applyingConfigUser == null)
         throw new ArgumentNullException("applyingConfigUser");
      if (fullConfig == null)
         throw new ArgumentNullException("fullConfig");
      if (usersConfig == null)
         throw new ArgumentNullException("usersConfig");

      this.applyingConfigUser = applyingConfigUser;
      this.fullConfig = fullConfig;
      this.usersConfig = usersConfig;
   }

   public CommonConfig Merge()
   {
      // Working on a copy keeps result edits off fullConfig, but the later channel steps still
      // modify fullConfig itself.
      var mergedConfig = fullConfig.GetDeepCopy();

      // The result takes the submission's revision identity, not the base's.
      mergedConfig.RevId = usersConfig.RevId;
      mergedConfig.RevNum = usersConfig.RevNum;
      mergedConfig.PrevRevId = usersConfig.PrevRevId;
      mergedConfig.TimeStamp = usersConfig.TimeStamp;

      // Only the names of servers present in both configs change. Servers found only in the
      // submission are not added, and base servers missing from it stay.
      foreach (var secServer in usersConfig.Servers)
      {
         var existedSecServer = mergedConfig.Servers.FirstOrDefault(a => a.Id == secServer.Id);
         if (existedSecServer != null)
         {
            existedSecServer.Name = secServer.Name;
         }
      }

      mergedConfig.MonitoringInfo = usersConfig.MonitoringInfo;

      MergeChannelsConfig(fullConfig, usersConfig, mergedConfig);
      MergeSecMapsAndSwitchers(fullConfig, usersConfig, mergedConfig);
      MergeArchiveMarkCategories(usersConfig, mergedConfig);

      return mergedConfig;
   }

   private void MergeChannelsConfig(CommonConfig systemConfig, CommonConfig juniorAdminConfig, CommonConfig resultConfig)
   {
      // Without channel rights the result keeps the base channels and bindings from the deep copy.
      if (!applyingConfigUser.Group.CanConfigureChannels)
         return;

      // Must run before the merged tree is built. It deletes from the base the configurable
      // channels the submission dropped, so MergeSecObject cannot copy them back.
      RemoveMissingChannels(systemConfig, juniorAdminConfig);
      var configIntersection = ConstructMergedChannelsConfig(systemConfig, juniorAdminConfig);

      resultConfig.SetChannelsConfig(configIntersection);
      UpdateChannelsBindings(juniorAdminConfig, resultConfig);
   }

   /// <summary>
   /// Copies every submitted binding over the result's, adding new keys. Keys present only in the
   /// result stay.
   /// </summary>
   private void UpdateChannelsBindings(CommonConfig newConfig, CommonConfig resultConfig)
   {
      foreach (var kvp in newConfig.ChannelsBindings)
      {
         resultConfig.ChannelsBindings[kvp.Key] = kvp.Value;
      }
   }

   /// <summary>
   /// Example: the user may configure A and B and the submission holds only A, so B is removed from
   /// oldConfig. A channel C outside the user's rights is never touched.
   /// </summary>
   private void RemoveMissingChannels(CommonConfig oldConfig, CommonConfig newConfig)
   {
      var allowedChannels = oldConfig.GetAllowedToConfigureChannelsForUser(applyingConfigUser);
      var channelsToRemove = GetChannelsToRemove(allowedChannels, newConfig.ChannelsConfig);

      RemoveChannelsFromConfig(oldConfig, channelsToRemove);
   }

   /// <summary>
   /// Starts from a copy of the submitted channel tree and grafts base content onto it. Objects in
   /// both trees gain the base channels the submission lacks. Base objects absent from the
   /// submission are attached, as whole subtrees, under their nearest ancestor that the submission
   /// has.
   /// </summary>
   private ChannelsConfig ConstructMergedChannelsConfig(CommonConfig oldConfig, CommonConfig newConfig)
   {
      var oldChannelsConfig = oldConfig.ChannelsConfig;
      var newChannelsConfig = newConfig.ChannelsConfig;

      var mergedConfig = newConfig.ChannelsConfig.GetDeepCopy();

      var headerSecObjects = oldChannelsConfig.SecObjects.Where(secObject => newChannelsConfig.HasSecObject(secObject.Id)).ToList();
      foreach (var secObject in headerSecObjects)
      {
         MergeSecObject(mergedConfig, secObject);
      }

      var newHeaderSecObjects = oldChannelsConfig.SecObjects.Except(headerSecObjects);
      foreach (var secObject in newHeaderSecObjects)
      {
         // A subtree grafted in an earlier iteration may already contain this object, in which
         // case it is skipped.
         if (!mergedConfig.HasSecObject(secObject.Id))
         {
            // Climbs to the highest ancestor whose parent exists in the submission. That
            // ancestor's subtree is grafted under the merged copy of that parent.
            var secObjectWithExistedParent = FindSecObjectWithExistedParent(newChannelsConfig, oldChannelsConfig, secObject);
            var parentObject = oldChannelsConfig.GetParentSecObject(secObjectWithExistedParent.Id);
            var existedParentsSecObject = mergedConfig.GetSecObject(parentObject.Id);

            // Strips from the base subtree any channels the submission already holds elsewhere, so
            // grafting does not duplicate them. This edits oldChannelsConfig.
            RemoveExistsChannelsInObject(newChannelsConfig, oldChannelsConfig, secObjectWithExistedParent);
            mergedConfig.AddSecObject(existedParentsSecObject, secObjectWithExistedParent);
         }
      }

      return mergedConfig;
   }

   private void RemoveExistsChannelsInObject(ChannelsConfig newChannelsConfig, ChannelsConfig oldChannelsConfig, SecObject secObject)
   {
      // Walks backwards so indexes stay valid if RemoveSecChannel also shrinks this object's
      // channel list.
      for (var i = secObject.channels.Count - 1; i >= 0; i--)
      {
         var secChannel = secObject.channels[i];
         if (newChannelsConfig.HasSecChannel(secChannel.Id))
         {
            oldChannelsConfig.RemoveSecChannel(secChannel.Id);
         }
      }

      foreach (var childObject in secObject.childObjects)
      {
         RemoveExistsChannelsInObject(newChannelsConfig, oldChannelsConfig, childObject);
      }
   }

   /// <summary>
   /// newChannelsConfig is the merged copy here. The Where filter runs lazily, so a channel added
   /// during the loop is seen by HasSecChannel for the following ones. A channel is skipped if it
   /// exists anywhere in the merged tree, not only in this object.
   /// </summary>
   private void MergeSecObject(ChannelsConfig newChannelsConfig, SecObject secObject)
   {
      var mergedSecObject = newChannelsConfig.GetSecObject(secObject.Id);
      foreach (var channel in secObject.channels.Where(channel => !newChannelsConfig.HasSecChannel(channel.Id)))
      {
         newChannelsConfig.AddChannel(mergedSecObject, channel);
      }
   }

   /// <summary>
   /// Recursive, one parent per call. It requires that some ancestor's parent exists in
   /// newChannelsConfig.
   /// </summary>
   private SecObject FindSecObjectWithExistedParent(ChannelsConfig newChannelsConfig, ChannelsConfig oldChannelsConfig, SecObject secObject)
   {
      var parent = oldChannelsConfig.GetParentSecObject(secObject.Id);
      if (newChannelsConfig.HasSecObject(parent.Id))
         return secObject;

      return FindSecObjectWithExistedParent(newChannelsConfig, oldChannelsConfig, parent);
   }

   private void RemoveChannelsFromConfig(CommonConfig config, IEnumerable<SecChannel> channelsToRemove)
   {
      foreach (var channel in channelsToRemove)
      {
         config.ChannelsConfig.RemoveSecChannel(channel.Id);
      }
   }

   /// <summary>
   /// Linear scan by Id over the submitted channels that returns the allowed channels the
   /// submission no longer has. An empty allowed list removes nothing.
   /// </summary>
   private IEnumerable<SecChannel> GetChannelsToRemove(List<SecChannel> allowedToConfigureChannels, ChannelsConfig channelsConfig)
   {
      var existedChannels = channelsConfig.SecChannels.ToList();
      var channelsToRemove = new List<SecChannel>();

      foreach (var channel in allowedToConfigureChannels)
      {
         if (!existedChannels.Exists(ch => ch.Id == channel.Id))
            channelsToRemove.Add(channel);
      }

      return channelsToRemove;
   }

   private void MergeSecMapsAndSwitchers(CommonConfig oldConfig, CommonConfig newConfig, CommonConfig resultConfig)
   {
      UpdateSecMaps(oldConfig, newConfig, resultConfig);
      UpdateMapsSwitchers(oldConfig, newConfig, resultConfig);
   }

   /// <summary>
   /// Rebuilds the switchers from scratch: the union of submitted and base switchers (submitted
   /// first, duplicates by Equals dropped), minus those the user could see in the base but omitted.
   /// </summary>
   private void UpdateMapsSwitchers(CommonConfig oldConfig, CommonConfig newConfig, CommonConfig resultConfig)
   {
      resultConfig.ClearMapSwitchers();
      var mapsSwitchers = GetAllSecMapsSwitchers(oldConfig, newConfig);
      RemoveMissingSecMapsSwitchers(oldConfig, newConfig, mapsSwitchers);

      foreach (var mapsSwitcher in mapsSwitchers)
      {
         resultConfig.AddMapSwitcher(mapsSwitcher);
      }
   }

   private void RemoveMissingSecMapsSwitchers(CommonConfig oldConfig, CommonConfig newConfig, List<SecMapsSwitcher> mapsSwitchers)
   {
      // Only switchers visible to this user's group in the base can be removed. Hidden ones
      // survive even though the submission lacks them.
      var availableConfig = CommonConfigExtensions.CutConfigForUserGroup(oldConfig, applyingConfigUser);
      var missingSecMapsSwitchers = GetMissingSecMapsSwitchers(availableConfig.SecMapsSwitchers, newConfig);

      foreach (var missingSecMapsSwitcher in missingSecMapsSwitchers)
      {
         mapsSwitchers.Remove(missingSecMapsSwitcher);
      }
   }

   private List<SecMapsSwitcher> GetMissingSecMapsSwitchers(IEnumerable<SecMapsSwitcher> availableSecMapsSwitchers, CommonConfig newConfig)
   {
      var missingSecMapsSwitchers = new List<SecMapsSwitcher>();
      foreach (var mapSwitcher in availableSecMapsSwitchers)
      {
         if (!newConfig.SecMapsSwitchers.Contains(mapSwitcher))
         {
            missingSecMapsSwitchers.Add(mapSwitcher);
         }
      }

      return missingSecMapsSwitchers;
   }

   private List<SecMapsSwitcher> GetAllSecMapsSwitchers(CommonConfig oldConfig, CommonConfig newConfig)
   {
      var allSecMaps = new List<SecMapsSwitcher>();
      allSecMaps.AddRange(newConfig.SecMapsSwitchers);

      foreach (var secMapsSwitcher in oldConfig.SecMapsSwitchers)
      {
         if (!allSecMaps.Contains(secMapsSwitcher))
         {
            allSecMaps.Add(secMapsSwitcher);
         }
      }

      return allSecMaps;
   }

   /// <summary>
   /// The result already holds the base maps through the deep copy, so only maps not in the base
   /// are added. Contains uses SecMap's Equals, which is reference equality unless overridden.
   /// </summary>
   private void UpdateSecMaps(CommonConfig oldConfig, CommonConfig newConfig, CommonConfig resultConfig)
   {
      var allSecMaps = GetAllSecMaps(oldConfig, newConfig);
      RemoveMissingSecMaps(oldConfig, newConfig, allSecMaps);
      var addedSecMaps = GetNewSecMaps(oldConfig, allSecMaps);

      foreach (var addedSecMap in addedSecMaps)
      {
         resultConfig.AddMap(addedSecMap);
      }
   }

   private List<SecMap> GetAllSecMaps(CommonConfig oldConfig, CommonConfig newConfig)
   {
      var allSecMaps = new List<SecMap>();
      allSecMaps.AddRange(newConfig.SecMaps);
      foreach (var secMap in oldConfig.SecMaps)
      {
         if (!allSecMaps.Contains(secMap))
         {
            allSecMaps.Add(secMap);
         }
      }
      return allSecMaps;
   }

   private List<SecMap> GetNewSecMaps(CommonConfig oldConfig, List<SecMap> allSecMaps)
   {
      var oldSecMaps = oldConfig.SecMaps.ToList();
      return allSecMaps.Where(secMap => !oldSecMaps.Contains(secMap)).ToList();
   }


   private void RemoveMissingSecMaps(CommonConfig oldConfig, CommonConfig newConfig, List<SecMap> secMaps)
   {
      // As with switchers, only maps the user's group can see in the base count as missing.
      var availableConfig = CommonConfigExtensions.CutConfigForUserGroup(oldConfig, applyingConfigUser);
      var missingMaps = GetMissingSecMaps(availableConfig.SecMaps, newConfig);

      foreach (var missingMap in missingMaps)
      {
         secMaps.Remove(missingMap);
      }
   }

   private IEnumerable<SecMap> GetMissingSecMaps(IEnumerable<SecMap> availableSecMaps, CommonConfig newConfig)
   {
      var missingSecMaps = new List<SecMap>();
      foreach (var secMap in availableSecMaps)
      {
         if (!newConfig.SecMaps.Contains(secMap))
         {
            missingSecMaps.Add(secMap);
         }
      }

      return missingSecMaps;
   }

   private void MergeArchiveMarkCategories(CommonConfig newConfig, CommonConfig resultConfig)
   {
      // Replaced outright by the submission's value, with no per-item merge.
      resultConfig.ArchiveMarkCategories = newConfig.ArchiveMarkCategories;
   }
}

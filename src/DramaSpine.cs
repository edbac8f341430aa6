/*
 * Dresses and animates Spine characters. Several entry points build a list of item indices from a
 * novel character's equipment, a shop preview or the starting items, and all of them end in
 * UpdateDress(List<int>, ...). That method clears every slot, assembles a fresh skin from
 * character skins and copied accessory attachments, applies it, and then selects the accessory
 * attachments. Item data is looked up through Singleton<ItemTable> by index everywhere. The
 * animation helpers build clip names as an action prefix plus an emotion suffix, and play a clip
 * only when the skeleton data contains that name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

using UnityEngine;

using Spine;
using Spine.Unity;
using Spine.Unity.Modules.AttachmentTools;

public static class DramaSpine
{

    /// <summary>
    /// Switches to the skin named "s_base" only when the skeleton data defines it. Otherwise the
    /// current skin stays as it is.
    /// </summary>
    public static void SetSubCharacterDress(SkeletonAnimation skeletonAnimation)
    {

        if (skeletonAnimation.skeleton.Data.FindSkin("s_base") != null)
        {
            skeletonAnimation.skeleton.SetSkin("s_base");
        }
    }

    /// <summary>
    /// Dresses the character at charIndex in all of its equipped items. A null novel or a null
    /// character returns before the skeleton is touched.
    /// </summary>
    public static void UpdateDress(UserNovel userNovel, int charIndex, SkeletonAnimation skeletonAnimation, SkeletonAnimation acc)
    {

        if (userNovel == null)
            return;

        var charData = userNovel.GetCharacter(charIndex);

        if (charData == null)
            return;

        UpdateDress(charData.GetEquipItemList(), skeletonAnimation, acc);
    }

    /// <summary>
    /// Like the UserNovel overload of UpdateDress, but keeps only equipped items whose table entry
    /// has a nonzero CharacterIndex. Indices missing from the table are dropped, and so are items
    /// with CharacterIndex 0, which UpdateDress would otherwise dress by copying attachments.
    /// </summary>
    public static void DialogDress(UserNovel userNovel, int charIndex, SkeletonAnimation skeletonAnimation, SkeletonAnimation acc)
    {

        if (userNovel == null)
            return;

        var charData = userNovel.GetCharacter(charIndex);

        if (charData == null)
            return;

        var itemList = charData.GetEquipItemList().Where(itemIndex => {
            
            var itemData = Singleton<ItemTable>.Instance.Get(itemIndex);

            if (itemData == null)
                return false;

            return itemData.CharacterIndex != 0;
        }).ToList();

        UpdateDress(itemList, skeletonAnimation, acc);
    }

    /// <summary>
    /// Previews itemIndex on top of the character's current equipment: equipped items that share a
    /// Slot with the new item are removed, and the new item is added after the rest. An itemIndex
    /// of 0 shows the plain equipment. An index missing from the table, or a null character,
    /// returns with no change to the skeleton.
    /// </summary>
    public static void ShopDress(UserNovel userNovel, int charIndex, int itemIndex, SkeletonAnimation skeletonAnimation, SkeletonAnimation acc)
    {

        if (userNovel == null)
            return;

        if (itemIndex == 0) {
            UpdateDress(userNovel, charIndex, skeletonAnimation, acc);

            return;
        }

        var addItemData = Singleton<ItemTable>.Instance.Get(itemIndex);

        if (addItemData == null)
            return;

        var charData    = userNovel.GetCharacter (charIndex);

        if (charData == null)
            return;

        // For a set item, an equipped item is kept only if its Slot differs from the Slot of every
        // member in indexList; members missing from the table are skipped. Example: set members in
        // slots 3 and 5 drop equipped items in slots 3 and 5 but keep one in slot 4.
        var itemList    = charData.GetEquipItemList().Where(_itemIndex => {

             var itemData = Singleton<ItemTable>.Instance.Get(_itemIndex);

            if (itemData == null)
                return false;

            if (addItemData.IsSet) {  
                for (int i = 0; i < addItemData.indexList.Length; i++) {
                    
                    var tempItemData = Singleton<ItemTable>.Instance.Get(addItemData.indexList[i]);

                    if (tempItemData == null) continue;

                    if (itemData.Slot == tempItemData.Slot) return false;
                }

                return true;
            }

            // For a single item, only equipped pieces in the same Slot are filtered out.
            return !(itemData.Slot == addItemData.Slot);
        }).ToList();

        // A set adds its member indices rather than its own index, each taken from the member's
        // table entry. The members land after the kept equipment, so UpdateDress appends them
        // last.
        if (addItemData.IsSet) {
            for (int i = 0; i < addItemData.indexList.Length; i++) {
                    
                var tempItemData = Singleton<ItemTable>.Instance.Get(addItemData.indexList[i]);

                if (tempItemData != null)
                    itemList.Add(tempItemData.Index);
            }
        }
        else {
            itemList.Add(itemIndex);    //  맨뒤에 최종 입고있는 아이템을 넣어준다.
        }

        UpdateDress(itemList, skeletonAnimation, acc);
    }

    /// <summary>
    /// Builds an outfit from the character's starting hair and wear plus itemIndex, dropping
    /// whichever starting piece shares the new item's Slot. Example: a new item in the hair's Slot
    /// gives [StartWear, itemIndex]. The method returns without dressing if itemIndex, StartHair or
    /// StartWear is missing from the table.
    /// </summary>
    public static void BasicAddDress(CharacterData charData, int charIndex, int itemIndex, SkeletonAnimation skeletonAnimation, SkeletonAnimation acc)
    {

        if (charData == null)
            return;

        var addItemData = Singleton<ItemTable>.Instance.Get(itemIndex);

        if (addItemData == null)
            return;
            
        var itemList    = new List<int>();

         var itemDataHair = Singleton<ItemTable>.Instance.Get(charData.StartHair);
        
        if (itemDataHair == null)
            return;
        
        if (addItemData.Slot != itemDataHair.Slot) {
            itemList.Add(charData.StartHair);
        }

        var itemDataWear = Singleton<ItemTable>.Instance.Get(charData.StartWear);
        
        if (itemDataWear == null)
            return;
        
        if (addItemData.Slot != itemDataWear.Slot) {
            itemList.Add(charData.StartWear);
        }
        
        // Items with CharacterIndex 0 are accepted for any character. A nonzero CharacterIndex
        // must equal charIndex, or an error is logged and the skeleton is left untouched, because
        // the check comes before UpdateDress is called.
        if (addItemData.CharacterIndex != 0) {
            if (addItemData.CharacterIndex != charIndex) {
                Debug.LogError("itemIndex = " + itemIndex + " 은 해당 캐릭터가 입을 수 없습니다.");
                return;
            }
        }

        itemList.Add(itemIndex);    //  맨뒤에 최종 입고있는 아이템을 넣어준다.

        UpdateDress(itemList, skeletonAnimation, acc);
    }


    /// <summary>
    /// Core dressing routine that every other dress method calls. It makes two passes over
    /// itemList. The first builds a new skin. After SetSkin, the setup pose and Apply, the second
    /// pass selects each accessory attachment on its slot. A null skeletonAnimation or skeleton
    /// logs an error before anything changes, and itemList must not be null.
    /// </summary>
    public static void UpdateDress(List<int> itemList, SkeletonAnimation skeletonAnimation, SkeletonAnimation acc)
    {

        if (skeletonAnimation == null || skeletonAnimation.skeleton == null) {
            Debug.LogError("skeletonAnimation null");
            return;
        }

        // Blanks every slot first, so a piece from an earlier outfit that the new skin lacks does
        // not stay visible.
        AllSlotReset(skeletonAnimation);

        Skin resultSkin   = new Skin ("customSkin");
        // Turns true once a character skin of SlotType.Wear has been appended. If none was,
        // "nudebase" is appended after every item.
        bool isExistWear  = false;

        //  반복 순회문에서 skin 의 Append 를 하면 skin 이 부족한 경계현상이 발생함
        //  Attachment 복사로 처리

        for (int i = 0; i < itemList.Count; i++) {

            // Items missing from the table are skipped, and the rest of the list is still dressed.
            ItemData itemData = Singleton<ItemTable>.Instance.Get(itemList[i]);

            if (itemData == null)
                continue;

            // Items with a nonzero CharacterIndex are whole skins in this skeleton's data, looked
            // up by SpineName. A missing skin is skipped without a log.
            if (itemData.CharacterIndex != 0) {

                var skin = skeletonAnimation.skeleton.Data.FindSkin(itemData.SpineName);

                if (skin != null) {
                    resultSkin.Append(skin);

                    if (itemData.SlotType == SlotType.Wear) {
                        isExistWear = true;
                    }
                }
            }
            else {

                // Items with CharacterIndex 0 are handled only when their SlotType is Acc; any
                // other slot type is ignored. The acc skeleton must be given for these, or the
                // item is logged and skipped.
                if (itemData.SlotType == SlotType.Acc) {

                    if (acc == null) { Debug.LogError("acc skeletonAnimation null"); continue; }

                    // The acc skeleton uses SpineName both as the slot name and as the attachment
                    // name for the lookup.
                    var attachment = acc.skeleton.GetAttachment(itemData.SpineName, itemData.SpineName);

                    if (attachment == null) {
                        Debug.LogError( string.Format("Attachment null {0}", itemData.SpineName));
                        continue;
                    }

                    // Stays -1 when Slot is outside 200 to 215 or this skeleton has no slot by
                    // that name, and the item is then skipped. Example: Slot 205 resolves to the
                    // index of "acc_glasses".
                    var slotIndexName = -1;

                    switch (itemData.Slot) {

                        case 200: slotIndexName = skeletonAnimation.skeleton.FindSlotIndex("acc_upper_left"); break;
                        case 201: slotIndexName = skeletonAnimation.skeleton.FindSlotIndex("acc_upper_right"); break;
                        case 202: slotIndexName = skeletonAnimation.skeleton.FindSlotIndex("acc_bottom_left"); break;
                        case 203: slotIndexName = skeletonAnimation.skeleton.FindSlotIndex("acc_bottom_right"); break;
                        case 204: slotIndexName = skeletonAnimation.skeleton.FindSlotIndex("acc_hat"); break;
                        case 205: slotIndexName = skeletonAnimation.skeleton.FindSlotIndex("acc_glasses"); break;
                        case 206: slotIndexName = skeletonAnimation.skeleton.FindSlotIndex("acc_bracelet_left"); break;
                        case 207: slotIndexName = skeletonAnimation.skeleton.FindSlotIndex("acc_bracelet_right"); break;
                        case 208: slotIndexName = skeletonAnimation.skeleton.FindSlotIndex("acc_hand_left"); break;
                        case 209: slotIndexName = skeletonAnimation.skeleton.FindSlotIndex("acc_hand_right"); break;
                        case 210: slotIndexName = skeletonAnimation.skeleton.FindSlotIndex("acc_earring_left"); break;
                        case 211: slotIndexName = skeletonAnimation.skeleton.FindSlotIndex("acc_earring_right"); break;
                        case 212: slotIndexName = skeletonAnimation.skeleton.FindSlotIndex("acc_necklace"); break;  //  목걸이
                        case 213: slotIndexName = skeletonAnimation.skeleton.FindSlotIndex("acc_back"); break;      //  등
                        case 214: slotIndexName = skeletonAnimation.skeleton.FindSlotIndex("acc_cheek_left"); break;
                        case 215: slotIndexName = skeletonAnimation.skeleton.FindSlotIndex("acc_cheek_right"); break;
                    }

                    if (slotIndexName < 0)
                        continue;

                    // Wraps the single attachment in a temporary skin of its own, placed on this
                    // skeleton's slot index, so it merges through the same Append used for
                    // character skins.
                    Skin acc_skin = new Skin(itemData.SpineName);

                    acc_skin.AddAttachment(slotIndexName, itemData.SpineName, attachment);
                    resultSkin.Append(acc_skin);
                }
            }
        }

        if (isExistWear == false) {

            // A missing "nudebase" skin is skipped, and the result then has no wear at all.
            Skin nude = skeletonAnimation.skeleton.Data.FindSkin("nudebase");
            if (nude != null) {
                resultSkin.Append(nude);
            }
        }

        // SetSlotsToSetupPose restores each slot's setup attachment, resolved against the new
        // skin, because AllSlotReset blanked every slot.
        skeletonAnimation.skeleton.SetSkin(resultSkin);
        skeletonAnimation.skeleton.SetSlotsToSetupPose();
        // AnimationState can be null, and then only the setup pose is shown.
        if (skeletonAnimation.AnimationState != null) skeletonAnimation.AnimationState.Apply(skeletonAnimation.skeleton); //바뀐skin을 반영하지 위해서는 Apply를 먼저 해준다.

        // A skin entry alone does not show an attachment; a slot displays one only after
        // SetAttachment selects it. This pass selects each Acc item's attachment by SpineName when
        // the current skin has it on that slot. Exceptions are logged rather than thrown, so the
        // skin already set stays in place. The Slot-to-name cases must match the first switch, so
        // a new accessory slot needs a case in both.
        try {
            
            for (int i = 0; i < itemList.Count; i++) {

                var itemData = Singleton<ItemTable>.Instance.Get(itemList[i]);
                if (itemData != null) {

                    if (itemData.SlotType == SlotType.Acc) {

                        switch (itemData.Slot) {

                            case 200: if (skeletonAnimation.skeleton.GetAttachment("acc_upper_left", itemData.SpineName) != null) 
                                            skeletonAnimation.skeleton.SetAttachment("acc_upper_left", itemData.SpineName); break;

                            case 201: if (skeletonAnimation.skeleton.GetAttachment("acc_upper_right", itemData.SpineName) != null) 
                                            skeletonAnimation.skeleton.SetAttachment("acc_upper_right", itemData.SpineName); break;

                            case 202: if (skeletonAnimation.skeleton.GetAttachment("acc_bottom_left", itemData.SpineName) != null) 
                                            skeletonAnimation.skeleton.SetAttachment("acc_bottom_left", itemData.SpineName); break;

                            case 203: if (skeletonAnimation.skeleton.GetAttachment("acc_bottom_right", itemData.SpineName) != null) 
                                            skeletonAnimation.skeleton.SetAttachment("acc_bottom_right", itemData.SpineName); break;

                            case 204: if (skeletonAnimation.skeleton.GetAttachment("acc_hat", itemData.SpineName) != null) 
                                            skeletonAnimation.skeleton.SetAttachment("acc_hat", itemData.SpineName); break;

                            case 205: if (skeletonAnimation.skeleton.GetAttachment("acc_glasses", itemData.SpineName) != null) 
                                            skeletonAnimation.skeleton.SetAttachment("acc_glasses", itemData.SpineName); break;

                            case 206: if (skeletonAnimation.skeleton.GetAttachment("acc_bracelet_left", itemData.SpineName) != null) 
                                            skeletonAnimation.skeleton.SetAttachment("acc_bracelet_left", itemData.SpineName); break;

                            case 207: if (skeletonAnimation.skeleton.GetAttachment("acc_bracelet_right", itemData.SpineName) != null) 
                                            skeletonAnimation.skeleton.SetAttachment("acc_bracelet_right", itemData.SpineName); break;

                            case 208: if (skeletonAnimation.skeleton.GetAttachment("acc_hand_left", itemData.SpineName) != null) 
                                            skeletonAnimation.skeleton.SetAttachment("acc_hand_left", itemData.SpineName); break;

                            case 209: if (skeletonAnimation.skeleton.GetAttachment("acc_hand_right", itemData.SpineName) != null) 
                                            skeletonAnimation.skeleton.SetAttachment("acc_hand_right", itemData.SpineName); break;
                                            
                            case 210: if (skeletonAnimation.skeleton.GetAttachment("acc_earring_left", itemData.SpineName) != null) 
                                            skeletonAnimation.skeleton.SetAttachment("acc_earring_left", itemData.SpineName); break;

                            case 211: if (skeletonAnimation.skeleton.GetAttachment("acc_earring_right", itemData.SpineName) != null) 
                                            skeletonAnimation.skeleton.SetAttachment("acc_earring_right", itemData.SpineName); break;

                            case 212: if (skeletonAnimation.skeleton.GetAttachment("acc_necklace", itemData.SpineName) != null) 
                                            skeletonAnimation.skeleton.SetAttachment("acc_necklace", itemData.SpineName); break;

                            case 213: if (skeletonAnimation.skeleton.GetAttachment("acc_back", itemData.SpineName) != null) 
                                            skeletonAnimation.skeleton.SetAttachment("acc_back", itemData.SpineName); break;

                            case 214: if (skeletonAnimation.skeleton.GetAttachment("acc_cheek_left", itemData.SpineName) != null) 
                                            skeletonAnimation.skeleton.SetAttachment("acc_cheek_left", itemData.SpineName); break;

                            case 215: if (skeletonAnimation.skeleton.GetAttachment("acc_cheek_right", itemData.SpineName) != null) 
                                            skeletonAnimation.skeleton.SetAttachment("acc_cheek_right", itemData.SpineName); break;
                        }
                    }
                }
            }
        } catch (System.Exception ex) {

            Debug.LogError(ex.ToString());
        }

    }

    /// <summary>
    /// Sets each slot's attachment to null by slot name. skeletonAnimation and its skeleton must
    /// not be null.
    /// </summary>
    public static void AllSlotReset(SkeletonAnimation skeletonAnimation)
    {
        
        foreach (Spine.Slot mySlot in skeletonAnimation.skeleton.slots) {
            skeletonAnimation.skeleton.SetAttachment(mySlot.Data.Name, null); //모든 슬롯의 Attachment 정보를 지운다.
        }
    }


    /// <summary>
    /// Removes every track's animation. Nothing happens when AnimationState is null.
    /// </summary>
    public static void StopAction(SkeletonAnimation skeletonAnimation)
    {
        if (skeletonAnimation.AnimationState != null) skeletonAnimation.AnimationState.ClearTracks();
    }

    /// <summary>
    /// Loops "base_idle_nor" on track 0. If the skeleton data lacks it, an error is logged and the
    /// tracks are unchanged.
    /// </summary>
    public static void DefaultAction(SkeletonAnimation skeletonAnimation)
    {
        
        if (skeletonAnimation.skeleton.Data.FindAnimation("base_idle_nor") != null) {
            if (skeletonAnimation.AnimationState != null) skeletonAnimation.AnimationState.SetAnimation(0, "base_idle_nor", true);
        }
        else {
            Debug.LogError("base_idle_nor 에니메이션이 없습니다.");
        }
    }

    /// <summary>
    /// Plays the change from nowAction to nextAction with nextEmotion on track 0. Example: Base to
    /// Think with Smile plays "think_ready_smile" once, then loops "think_idle_smile". Leaving an
    /// action for Base plays "&lt;action&gt;_back_&lt;emotion&gt;" and then
    /// "base_idle_&lt;emotion&gt;". Any other pair loops only nextAction's idle. A missing ready or
    /// back clip falls back to looping the idle directly, and a missing idle clip leaves the track
    /// as it was.
    /// </summary>
    public static void RunCharacterAction(SkeletonAnimation skeletonAnimation, CharacterAction nowAction, CharacterAction nextAction, CharacterEmotion nextEmotion)
    {

        if (skeletonAnimation == null || skeletonAnimation.skeleton == null) {
            Debug.LogError("skeletonAnimation null");
            return;
        }    

        // An empty readyAct or backAct later means no transition clip is played.
        StringBuilder readyAct  = new StringBuilder("");
        StringBuilder backAct   = new StringBuilder("");
        StringBuilder nextAct   = new StringBuilder("");

        bool readyFlag = false; //ready flag
        bool backFlag = false;  //back flag

        // The two flags never both turn true: ready only for Base to an action, back only for an
        // action to Base.
        if (nowAction == CharacterAction.Base && nextAction != CharacterAction.Base)
        {
            readyFlag = true; //기본상태에서 액션으로 변경이라면
        }
        else if (nowAction != CharacterAction.Base && nextAction == CharacterAction.Base)
        {
            backFlag = true; //액션상태에서 기본상태로 변경이라면
        }

        if (readyFlag)
        {
            // A nextAction outside these four cases leaves both readyAct and nextAct empty here.
            switch (nextAction)
            {
                case CharacterAction.Armrest:
                    readyAct.Append("armrest_ready_");
                    nextAct.Append("armrest_idle_");
                    break;
                case CharacterAction.Think:
                    readyAct.Append("think_ready_");
                    nextAct.Append("think_idle_");
                    break;
                case CharacterAction.Shy:
                    readyAct.Append("shy_ready_");
                    nextAct.Append("shy_idle_");
                    break;
                case CharacterAction.Motion2:
                    readyAct.Append("motion2_ready_");
                    nextAct.Append("motion2_idle_");
                    break;
            }

        }
        if (backFlag)
        {
            switch (nowAction)
            {
                case CharacterAction.Armrest:
                    backAct.Append("armrest_back_");
                    break;
                case CharacterAction.Think:
                    backAct.Append("think_back_");
                    break;
                case CharacterAction.Shy:
                    backAct.Append("shy_back_");
                    break;
                case CharacterAction.Motion2:
                    backAct.Append("motion2_back_");
                    break;
            }
            // In the back branch nextAction is always Base, so only its case can match here.
            switch (nextAction)
            {
                case CharacterAction.Base:
                    nextAct.Append("base_idle_");
                    break;
                case CharacterAction.Armrest:
                    nextAct.Append("armrest_idle_");
                    break;
                case CharacterAction.Think:
                    nextAct.Append("think_idle_");
                    break;
                case CharacterAction.Shy:
                    nextAct.Append("shy_idle_");
                    break;
                case CharacterAction.Motion2:
                    nextAct.Append("motion2_idle_");
                    break;
            }
        }
        // Covers Base to Base and an action to another action, where no transition clip exists.
        if (!readyFlag && !backFlag)
        { //실행되는 동작 판단
            switch (nextAction)
            {
                case CharacterAction.Base:
                    nextAct.Append("base_idle_");
                    break;
                case CharacterAction.Armrest:
                    nextAct.Append("armrest_idle_");
                    break;
                case CharacterAction.Think:
                    nextAct.Append("think_idle_");
                    break;
                case CharacterAction.Shy:
                    nextAct.Append("shy_idle_");
                    break;
                case CharacterAction.Motion2:
                    nextAct.Append("motion2_idle_");
                    break;
            }
        }

        // The suffix goes onto readyAct and backAct only when they already hold a prefix, so an
        // empty builder stays empty. nextAct gets the suffix in every case listed. An emotion
        // outside these six appends nothing, which leaves names ending in an underscore.
        switch (nextEmotion)
        { //실행될 감정 판단

            case CharacterEmotion.Nor:
                if (readyAct.Length > 0)
                {
                    readyAct.Append("nor");
                }
                if (backAct.Length > 0)
                {
                    backAct.Append("nor");
                }
                nextAct.Append("nor");
                break;
            case CharacterEmotion.Smile:
                if (readyAct.Length > 0)
                {
                    readyAct.Append("smile");
                }
                if (backAct.Length > 0)
                {
                    backAct.Append("smile");
                }
                nextAct.Append("smile");
                break;
            case CharacterEmotion.Sad:
                if (readyAct.Length > 0)
                {
                    readyAct.Append("sad");
                }
                if (backAct.Length > 0)
                {
                    backAct.Append("sad");
                }
                nextAct.Append("sad");
                break;
            case CharacterEmotion.Angry:
                if (readyAct.Length > 0)
                {
                    readyAct.Append("angry");
                }
                if (backAct.Length > 0)
                {
                    backAct.Append("angry");
                }
                nextAct.Append("angry");
                break;
            case CharacterEmotion.Panic:
                if (readyAct.Length > 0)
                {
                    readyAct.Append("panic");
                }
                if (backAct.Length > 0)
                {
                    backAct.Append("panic");
                }
                nextAct.Append("panic");
                break;
            case CharacterEmotion.Shy:
                if (readyAct.Length > 0)
                {
                    readyAct.Append("shy");
                }
                if (backAct.Length > 0)
                {
                    backAct.Append("shy");
                }
                nextAct.Append("shy");
                break;
        }

        // 캐릭터가 ready나 back이 되는 경우는 기본 모션에서 동작하는것밖에 없음. (기본모션이 아닌 상태에서 상황 변경이 있을경우는 조심해야함)
        // ready에서 back을 함께 했을때도 문제가 발생
        if (readyAct.Length > 0)
        {
            // Plays the ready clip once and queues the idle clip to loop with a delay of 0, so in
            // Spine it starts when the ready clip ends.
            if (skeletonAnimation.skeleton.Data.FindAnimation(readyAct.ToString()) != null)
            { //준비 모션이 있을시
                skeletonAnimation.AnimationState.SetAnimation(0, readyAct.ToString(), false); //준비모션
                if (skeletonAnimation.skeleton.Data.FindAnimation(nextAct.ToString()) != null)
                { //행동모션의 다음모션 있을시
                    skeletonAnimation.AnimationState.AddAnimation(0, nextAct.ToString(), true, 0f); // nextAct 모션
                }

            }
            else
            {

                // Without a ready clip the idle clip replaces the current track at once.
                if (skeletonAnimation.skeleton.Data.FindAnimation(nextAct.ToString()) != null)
                {
                    skeletonAnimation.AnimationState.SetAnimation(0, nextAct.ToString(), true); // 행동모션
                }
            }
        }
        else if (backAct.Length > 0)
        {
            // Same sequence as the ready branch, with the back clip played before the idle clip.
            if (skeletonAnimation.skeleton.Data.FindAnimation(backAct.ToString()) != null)
            { //원위치 모션이 있을시
                skeletonAnimation.AnimationState.SetAnimation(0, backAct.ToString(), false); // back 모션
                if (skeletonAnimation.skeleton.Data.FindAnimation(nextAct.ToString()) != null)
                {
                    skeletonAnimation.AnimationState.AddAnimation(0, nextAct.ToString(), true, 0f); // nextAct모션
                }

            }
            else
            {

                if (skeletonAnimation.skeleton.Data.FindAnimation(nextAct.ToString()) != null)
                {
                    skeletonAnimation.AnimationState.SetAnimation(0, nextAct.ToString(), true);
                }
            }
        }
        else
        {
            // With no transition, the looping idle replaces whatever is on track 0.
            if (skeletonAnimation.skeleton.Data.FindAnimation(nextAct.ToString()) != null)
            {
                skeletonAnimation.AnimationState.SetAnimation(0, nextAct.ToString(), true); // 기본모션
            }
        }
    }

    /// <summary>
    /// Loops an idle clip chosen by a two-digit code: act / 10 becomes the CharacterAction and act
    /// % 10 the CharacterEmotion. Example: 21 gives (CharacterAction)2 and (CharacterEmotion)1. No
    /// ready or back clip is played, and nothing changes when the built name is missing from the
    /// skeleton data.
    /// </summary>
    public static void DialogCharacterAction(SkeletonAnimation skeletonAnimation, int act)
    {

        if (skeletonAnimation == null || skeletonAnimation.skeleton == null) {
            Debug.LogError("skeletonAnimation null");
            return;
        }    

        // With integer division, a code above 99 gives an action value of 10 or more, and the
        // emotion always comes from the last digit only.
        CharacterAction action   = (CharacterAction)(act / 10);
        CharacterEmotion emotion = (CharacterEmotion)(act % 10);

        StringBuilder animationName = new StringBuilder("");

        switch (action)
        {
            case CharacterAction.Base:
                animationName.Append("base_idle_");
                break;
            case CharacterAction.Armrest:
                animationName.Append("armrest_idle_");
                break;
            case CharacterAction.Think:
                animationName.Append("think_idle_");
                break;
            case CharacterAction.Shy:
                animationName.Append("shy_idle_");
                break;
            case CharacterAction.Motion2:
                animationName.Append("motion2_idle_");
                break;
        }

        switch (emotion)
        {

            case CharacterEmotion.Nor:
                animationName.Append("nor");
                break;
            case CharacterEmotion.Smile:
                animationName.Append("smile");
                break;
            case CharacterEmotion.Sad:
                animationName.Append("sad");
                break;
            case CharacterEmotion.Angry:
                animationName.Append("angry");
                break;
            case CharacterEmotion.Panic:
                animationName.Append("panic");
                break;
            case CharacterEmotion.Shy:
                animationName.Append("shy");
                break;
        }

        if (skeletonAnimation.skeleton.Data.FindAnimation(animationName.ToString()) != null) {
            skeletonAnimation.AnimationState.SetAnimation(0, animationName.ToString(), true);
        }
    }

    /// <summary>
    /// Splits the code the same way as DialogCharacterAction, e.g. 34 gives (CharacterAction)3 and
    /// (CharacterEmotion)4, and then runs the enum overload with its ready and back transitions.
    /// </summary>
    public static void RunCharacterAction(SkeletonAnimation skeletonAnimation, CharacterAction nowAction, int nextAct)
    {
        int action    = nextAct / 10;
        int emotion   = nextAct % 10;

        RunCharacterAction(skeletonAnimation, nowAction, (CharacterAction)action, (CharacterEmotion)emotion);
    }

    /// <summary>
    /// With mask true, every atlas material gets "Custom/SpineShader"; with mask false, each gets
    /// "Spine/Skeleton". The materials come from the SkeletonDataAsset's atlas assets, so other
    /// skeletons that use the same atlas assets change too.
    /// </summary>
    public static void ChangeShader(SkeletonAnimation skeletonAnimation, bool mask)
    {

        if (skeletonAnimation == null || skeletonAnimation.skeleton == null) {
            Debug.LogError("skeletonAnimation null");
            return;
        }    

        if (mask)
        {
            Shader spriteShader = Shader.Find("Custom/SpineShader");

            foreach (AtlasAsset atlasAsset in skeletonAnimation.SkeletonDataAsset.atlasAssets)
            {
                for (int i = 0; i < atlasAsset.materials.Length; i++)
                {
                    // Materials that already use the chosen shader are left as they are.
                    if (atlasAsset.materials[i].shader != spriteShader)
                    {
                        atlasAsset.materials[i].shader = spriteShader;
                    }
                }
            }
        }
        else
        {
            Shader spriteShader = Shader.Find("Spine/Skeleton");
            foreach (AtlasAsset atlasAsset in skeletonAnimation.SkeletonDataAsset.atlasAssets)
            {
                for (int i = 0; i < atlasAsset.materials.Length; i++)
                {
                    if (atlasAsset.materials[i].shader != spriteShader)
                    {
                        atlasAsset.materials[i].shader = spriteShader;
                    }
                }
            }
        }
    }
}

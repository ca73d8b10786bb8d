/*
 * Handles channel group configuration: it fetches one group, deletes a group, or saves one by
 * adding or updating it. A single GwOpGroupDao held in a field serves every action of the handler
 * instance. Save checks the name and the posted JSON weights before it checks for a duplicate name
 * and writes.
 */
using Common;
using Dao;
using System.Text;
using Model;
using Newtonsoft.Json;
using System;
using Newtonsoft.Json.Linq;
using System.Linq;

/// <summary>
/// 通道组 配置
/// </summary>
public class GwOpGroupHandler : PageHandler<Model.SysUser>
{
    private GwOpGroupDao _Dao = new GwOpGroupDao();

    public override JsonPageResult ProcessRequestInternal(PageContext<Model.SysUser> context)
    {
        string action = context.GetString("action");
        switch (action)
        {
            case "delete":
                return Delete(context);
            case "save":
                return Save(context);
            case "getGroup":
                return GetGroup(context);
            default:
                throw new Exception("Invalid Action=" + action);
        }
    }

    private JsonPageResult GetGroup(PageContext<SysUser> context)
    {
        // This action reads "groupid" in lower case, while delete and save read "groupID".
        int groupID = context.GetInt("groupid");
        JToken result = _Dao.GetGroup(groupID);
        return new JsonPageResult(true, result);
    }

    private JsonPageResult Delete(PageContext<SysUser> context)
    {
        int groupID = context.GetInt("groupID");
        _Dao.Delete(groupID);
        return new JsonPageResult(true, "通道组删除成功！");
    }

    private JsonPageResult Save(PageContext<SysUser> context)
    {
        int groupID = context.GetInt("groupID");
        string groupName = context.GetString("groupName");
        string groupDatas = context.GetString("groupData");

        if (string.IsNullOrEmpty(groupName))
            throw new ArgumentException("通道组名称不能为空！");
        // groupData is expected to be a JSON array of channel objects, each carrying a weight.
        JArray datas = JsonConvert.DeserializeObject<JArray>(groupDatas);

        if (string.IsNullOrEmpty(groupDatas) || datas == null)
            throw new ArgumentException("通道数据异常，请重新设置！");

        //判断输入
        foreach (var i in datas)
        {
            // Each weight must be between 0 and 10, both ends included.
            if (i.Value<int>("weight") < 0 || i.Value<int>("weight") > 10)
                throw new ArgumentException("每个通道权重范围必须在0-10之间！");
        }
        // At least one weight must be positive: [0,0] is rejected and [0,3] passes.
        if (datas.Sum(i => i.Value<int>("weight")) == 0)
            throw new ArgumentException("通道权重不能全部为0！");
        //检查名称
        if (_Dao.IsGroupNameExists(groupID, groupName))
            throw new ArgumentException("通道组名称重复，请重新输入！");
        // A positive id updates that group; 0 or less adds a new one. In both cases the raw posted
        // JSON string is stored, not the parsed array.
        if (groupID > 0)
            _Dao.Update(groupID, groupName, groupDatas);
        else
            _Dao.Add(groupName, groupDatas);

        return new JsonPageResult(true, "通道组保存成功！");
    }
}

<html>
<head>
<title>IxroVio - <%ds_tpdoc%></title>
<%!main\head.aspx%>
</head>
<body>
<h2><%ds_tpdoc%></h2>
<p><%des_ana%> - <%ds_unt%> <%.ds_att%> <%.dt_erzi%></p>
<p class="err"><%_errormsg%></p>
<form name="frm" id="frm" method="post" enctype="multipart/form-data" action="ixrovio.aspx">
<input type="hidden" name="_tag" value="doc"/><input type="hidden" name="_prm" value="save"/>
<input type="hidden" name="id_doc" value="<%.id_doc%>"/><input type="hidden" name="id_tpdoc" value="<%.id_tpdoc%>"/>
<input type="hidden" name="id_fas" value="<%.id_fas%>"/><input type="hidden" name="id_erz" value="<%.id_erz%>"/>
<input type="hidden" name="xml"/>
<p>Titolo <input type="text" name="ds_doc" value="<%ds_doc%>" size="50"/>
Data <input type="text" name="dt_doc" value="<%dt_doc%>" size="10"/> Ora <input type="text" name="tm_doc" value="<%tm_doc%>" size="5"/></p>
<div id="sections"></div>
<p><input type="button" value="Salva" onclick="docSave()"/> <input type="button" value="Annulla" onclick="history.back()"/></p>
</form>
<div style="display:none">
<span id="p_des_ana"><%.des_ana%></span><span id="p_ds_unt"><%.ds_unt%></span><span id="p_ds_ute"><%_ds_ute%></span>
<span id="p_dt_now"><%_dt_exec%></span><span id="p_sex_ana"><%.sex_ana%></span><span id="p_dtn_ana"><%.dtn_ana%></span>
<span id="p_eta_ana"><%.eta_ana%></span><span id="p_ema_ana"><%.ema_ana%></span><span id="p_tel_ana"><%.tel_ana%></span>
<span id="p_ind_ana"><%.ind_ana%></span><span id="p_dt_att"><%.dt_att%></span><span id="p_dt_erzi"><%.dt_erzi%></span>
<span id="p_dt_erzf"><%.dt_erzf%></span><span id="p_ds_att"><%.ds_att%></span><span id="p_ds_ris"><%.ds_ris%></span><span id="p_ds_ctr"><%.ds_ctr%></span>
</div>
<script type="text/xml" id="tpdoc"><%xml_tpdoc%></script>
<script>
var items=[],n=0;
function esc(s){return String(s).replace(/&/g,'&amp;').replace(/</g,'&lt;').replace(/>/g,'&gt;').replace(/'/g,'&apos;');}
function mk(tag,attrs){var e=document.createElement(tag);for(var a in attrs)e.setAttribute(a,attrs[a]);return e;}
var tp=new DOMParser().parseFromString(document.getElementById('tpdoc').textContent.trim(),'text/xml').documentElement;
Array.prototype.forEach.call(tp.children,function(sec){
  var fs=mk('fieldset'),lg=mk('legend');lg.textContent=sec.getAttribute('name');fs.appendChild(lg);
  Array.prototype.forEach.call(sec.children,function(el){
    var t=el.getAttribute('type'),ctx=el.getAttribute('context')||'',old=el.getAttribute('old_val'),p=mk('p'),lb=mk('b'),it={sec:sec.getAttribute('name'),name:el.getAttribute('name'),type:t},id='e'+(n++),inp;
    lb.textContent=(el.getAttribute('title')||it.name)+' ';p.appendChild(lb);
    if(t=='select'){inp=mk('select',{id:id});ctx.split(',').forEach(function(o,i){inp.options.add(new Option(o,i));});
      if(el.getAttribute('old_cod')!=null)inp.value=el.getAttribute('old_cod');}
    else if(t=='texts'||t=='textm'||t=='textl'){inp=mk('textarea',{id:id,cols:80,rows:t=='texts'?2:t=='textm'?5:12});inp.value=old!=null?old:ctx;}
    else if(t=='check'){inp=mk('input',{type:'checkbox',id:id});}
    else if(t=='file'){if(el.getAttribute('old')){inp=mk('input',{type:'checkbox',id:id,checked:'1'});it.old=el.getAttribute('old');
        var a=mk('a',{href:el.getAttribute('path')+it.old,target:'_blank'});a.textContent=it.old;p.appendChild(a);}
      else inp=mk('input',{type:'file',id:id,name:'f_'+id});}
    else if(t=='lookup'){inp=mk('input',{type:'hidden',id:id,value:el.getAttribute('old_cod')||''});
      var ds=mk('input',{type:'text',id:id+'ds',readonly:'1',value:old||''}),b=mk('input',{type:'button',value:'...'});
      b.onclick=function(){lfLook('elem',id,id+'ds','&cd_tab='+ctx);};p.appendChild(ds);p.appendChild(b);it.ds=ds;}
    else{inp=mk('input',{type:'text',id:id,size:t=='string'?50:12});
      if(t=='param'){inp.readOnly=true;var s=document.getElementById('p_'+el.getAttribute('subtype'));inp.value=old!=null?old:(s?s.textContent:'');}
      else inp.value=old!=null?old:ctx;}
    p.insertBefore(inp,p.childNodes[1]||null);it.inp=inp;items.push(it);fs.appendChild(p);
  });
  document.getElementById('sections').appendChild(fs);
});
function docSave(){
  var x='<doc>',sec=null;
  items.forEach(function(it){var v=it.inp.value,e;
    if(it.sec!=sec){if(sec!=null)x+='</'+sec+'>';sec=it.sec;x+='<'+sec+'>';}
    if(it.type=='select')e="<"+it.name+" cd='"+esc(v)+"'>"+esc(it.inp.options[it.inp.selectedIndex].text)+"</"+it.name+">";
    else if(it.type=='lookup')e="<"+it.name+" cd='"+esc(v)+"'>"+esc(it.ds.value)+"</"+it.name+">";
    else if(it.type=='check')e="<"+it.name+">"+(it.inp.checked?'S':'')+"</"+it.name+">";
    else if(it.type=='file'){e='';if(it.old&&it.inp.checked)e="<"+it.name+" file='"+esc(it.old)+"'/>";
      else if(!it.old&&it.inp.files.length)e="<"+it.name+" file='"+esc(it.inp.files[0].name)+"'/>";
      else if(!it.old)it.inp.disabled=true;}
    else e="<"+it.name+">"+esc(v)+"</"+it.name+">";
    x+=e;});
  if(sec!=null)x+='</'+sec+'>';
  frm.xml.value=x+'</doc>';frm.submit();
}
</script>
</body>
</html>

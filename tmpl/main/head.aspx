<meta charset="utf-8"/>
<style>
body { font-family: sans-serif; font-size: 0.9em; }
tr.reverse, thead.reverse { background: #336; color: #fff; font-weight: bold; }
tr.p { background: #eef; } tr.d { background: #fff; } tr.x { background: #ccc; text-decoration: line-through; }
a.menu { color: #336; font-weight: bold; } .err { color: #c00; font-weight: bold; } .msg { color: #060; }
</style>
<script>
function fSubmit(f,tag,prm){f._tag.value=tag;f._prm.value=prm;f.submit();}
function fSet(f,name,value){f.elements[name].value=value;}
function _logout(){fSubmit(frm,'welcome','logout');}
function lfLook(prm,fid,fds,q){window.open('ixrovio.aspx?_tag=look&_prm='+prm+'&fid='+fid+'&fds='+fds+(q?q:''),'look','width=600,height=500,scrollbars=1');}
</script>
